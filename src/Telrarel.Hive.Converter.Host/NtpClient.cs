/*
 * Gets the current time from an NTP server over UDP port 123. The parameterless-server overload
 * takes the server from a registry value, or uses the built-in default when that is empty or
 * unreadable. If that query fails for any reason other than caller cancellation, it tries the
 * default server once, provided a different server was used first. The other overload sends one
 * 48-byte client request, races the reply against a timeout, and turns the reply's transmit
 * timestamp into a UTC DateTime.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

internal sealed class NtpClient
{
    /// <summary>
    /// NTP timestamps count seconds from this UTC instant.
    /// </summary>
    static readonly DateTime epoch = new DateTime(1900,1,1,0,0,0,DateTimeKind.Utc);
    static readonly string DefaultServer = StringLookup.GetString(1321048478);

    public NtpClient()
    {
    }

    public static string GetRegistryTimeServer()
    {
        string server = Registry.GetValue(StringLookup.GetString(1321048137), StringLookup.GetString(1321048091), string.Empty) as string;
        if (string.IsNullOrEmpty(server))
            return string.Empty;
        if (!server.Contains(StringLookup.GetString(1321048107)))
            return server.Trim();

        // Keeps only the text before the first comma, so "a, b" yields "a".
        server = server.Split(new char[] { ',' })[0].Trim();
        return server;
    }

    public static async Task<DateTime> GetNetworkTimeAsync(int timeoutMs, CancellationToken ct)
    {
        string server = DefaultServer;
        Exception firstError = null;
        // A failed registry read is ignored, and server keeps the default value.
        try
        {
            server = GetRegistryTimeServer();
        }
        catch
        {
        }

        try
        {
            if (string.IsNullOrEmpty(server))
                server = DefaultServer;
            return await GetNetworkTimeAsync(server, timeoutMs, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            firstError = ex;
        }

        // Retries only when a different server was tried, since otherwise it would repeat the same
        // failed query.
        if (server != DefaultServer)
        {
            try
            {
                return await GetNetworkTimeAsync(DefaultServer, timeoutMs, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch
            {
                throw new Exception(StringLookup.GetString(1321043625) + server + StringLookup.GetString(1321048401), firstError);
            }
        }

        throw new Exception(StringLookup.GetString(1321043625) + server + StringLookup.GetString(1321048401), firstError);
    }

    public static async Task<DateTime> GetNetworkTimeAsync(
        string server, int timeoutMs, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(server)) throw new ArgumentException(StringLookup.GetString(1321048348), StringLookup.GetString(1321048383));
        if (timeoutMs <= 0) throw new ArgumentOutOfRangeException(StringLookup.GetString(1321048372));

        byte[] data = new byte[48];
        data[0] = 0x23; // LI=0, VN=4, Mode=3

        using (var udp = new UdpClient())
        {
            udp.Connect(server, 123);
            await udp.SendAsync(data, data.Length).ConfigureAwait(false);

            var receiveTask = udp.ReceiveAsync();
            // The delay uses the same token, so cancelling ends the wait early; the check below
            // tells cancellation apart from a timeout.
            var timeoutTask = Task.Delay(timeoutMs, ct);
            var completed   = await Task.WhenAny(receiveTask, timeoutTask).ConfigureAwait(false);

            if (completed != receiveTask)
            {
                ct.ThrowIfCancellationRequested();
                throw new TimeoutException(string.Format(StringLookup.GetString(1321048516), timeoutMs));
            }

            var result = receiveTask.Result;
            var buf = result.Buffer;
            // Shorter replies are rejected, which also makes the reads at offsets 40 and 44 stay
            // in bounds.
            if (buf == null || buf.Length < 48)
                throw new InvalidOperationException(StringLookup.GetString(1321048562));

            // Transmit Timestamp = bytes[40..47]
            ulong seconds  = ReadUInt32BE(buf, 40);                 // unsigned int 32
            // A fraction field of 0x80000000 gives 2147483648 / 4294967296 = 0.5 seconds.
            double fraction = ReadUInt32BE(buf, 44) / 4294967296.0; // /2^32

            var ts = seconds + fraction; // seconds since 1900-01-01 UTC
            // For example, seconds = 3600 with fraction 0.5 gives 1900-01-01 01:00:00.5 UTC.
            return epoch.AddSeconds(ts);
        }
    }

    /// <summary>
    /// Reads four bytes in big-endian order, so 00 00 01 00 gives 256.
    /// </summary>
    static uint ReadUInt32BE(byte[] a, int i)
        => ((uint)a[i] << 24) | ((uint)a[i+1] << 16) | ((uint)a[i+2] << 8) | (uint)a[i+3];
}
