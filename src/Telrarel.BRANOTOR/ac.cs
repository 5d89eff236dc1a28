/*
 * Provides two lookups. PdsVersionTable converts between BRANOTOR_PDS_VERSION_ID values and their
 * names through a fixed three-entry table. RuntimeKey.GetKey produces a 64-bit value derived from
 * this assembly's name, its public key token and the metadata tokens of its nested types. GetKey
 * returns 0 unless both the calling assembly and the frame above it belong to this assembly. On
 * first demand it computes the value under a lock and hands it to keyHolder. Because metadata
 * tokens feed the result, adding, removing or reordering the nested types can change it.
 */
using System ;
using System.Collections.Generic ;
using System.Text ;
using System.Reflection ;
using System.Diagnostics ;
using System.Runtime.CompilerServices ;

namespace Telrarel.BRANOTOR
{
    //*******************************************
    internal struct PdsVersionEntry
    {
        internal BRANOTOR_PDS_VERSION_ID Id ;
        internal string Name ;
        internal PdsVersionEntry(BRANOTOR_PDS_VERSION_ID a, string b)
        {
            this.Id = a ;
            this.Name = b ;
        }
    } ;
    //*******************************************
    internal static class PdsVersionTable
    {
        private static PdsVersionEntry[] entries = {
              new PdsVersionEntry( BRANOTOR_PDS_VERSION_ID.PDS_VERSION_INIT   , string.Empty )
            , new PdsVersionEntry( BRANOTOR_PDS_VERSION_ID.PDS_VERSION_SMPLSEL , StringLookup.GetString( -859940723) )
            , new PdsVersionEntry( BRANOTOR_PDS_VERSION_ID.PDS_VERSION_SPOTDTCT1 , StringLookup.GetString( -859940734) )
        } ;
        //***********************************************
        internal static BRANOTOR_PDS_VERSION_ID ToVersionId( string a )
        {
            // Linear search returning the first entry whose name matches. Any other name yields
            // PDS_VERSION_UNK instead of throwing.
            for (int i = 0 ; i < entries.Length ; i++ )
            {
                if ( entries[i].Name == a )
                {
                    return entries[i].Id ;
                }
            }
            return BRANOTOR_PDS_VERSION_ID.PDS_VERSION_UNK ;
        }
        //***********************************************
        internal static string ToVersionName( BRANOTOR_PDS_VERSION_ID a)
        {
            // The reverse lookup throws for any id not among the table entries, unlike
            // ToVersionId, which falls back to PDS_VERSION_UNK.
            for (int i = 0 ; i < entries.Length ; i++ )
            {
                if ( entries[i].Id == a )
                {
                    return entries[i].Name ;
                }
            }
            throw new ArgumentException( StringLookup.GetString( -859940681) ) ;
        }
        //***********************************************
    }
    //*******************************************
    internal static partial class RuntimeKey // 基盤クラス
    {
        private static KeyHolder keyHolder = new KeyHolder() ;

        private sealed partial class KeyHolder
        {
            private int _value ;  // Value
            private int _mask ;  // Mask
            //***********************************
            internal KeyHolder() { this.es( 0L ) ; }
        }
        //***********************************
        [MethodImpl( MethodImplOptions.NoInlining )]
        internal static long GetKey()
        {
            // NoInlining on this method keeps GetCallingAssembly pointing at the real caller.
            // Either check failing returns 0 without touching keyHolder.
            if ( Assembly.GetCallingAssembly() != typeof(RuntimeKey).Assembly || !IsCallerValid() )
            {
                return 0 ;
            }
            // keyHolder doubles as the monitor, so concurrent first calls compute the value once.
            // Later callers see the nonzero result from keyHolder.es().
            lock ( keyHolder )
            {
                long wh = keyHolder.es() ;
                // A computed value that happens to be 0 would be recomputed on every call.
                if ( wh == 0 )
                {
                    //*** 初めて要求されたときのみ実行する ***
                    Assembly wa = Assembly.GetExecutingAssembly() ;
                    List<Byte> chk_ba = new List<Byte>() ;
                    AssemblyName name ;
                    try
                    {
                        name = wa.GetName() ;
                    }
                    catch ( Exception )
                    {
                        // Falls back to parsing FullName when GetName throws, so the name and
                        // token still come from the same assembly identity.
                        name = new AssemblyName( wa.FullName ) ;
                    }
                    byte[] array = name.GetPublicKeyToken() ;
                    // An empty token is treated as absent, so only a non-empty token contributes
                    // bytes.
                    if ( array != null && array.Length == 0 ) { array = null ; }
                    if ( array != null) { chk_ba.AddRange( array ) ; }
                    chk_ba.AddRange( System.Text.Encoding.Unicode.GetBytes( name.Name ) ) ;
                    int val1 = GetToken( typeof( RuntimeKey ) ) ;
                    int val2 = TokenSourceA.ex() ;
                    // The eight bytes interleave val1 (bits 24, 16, 0, 8) with val2 (bits 24, 8,
                    // 16, 0). Changing this order or the shifts changes the key.
                    chk_ba.Add( (Byte)( val1 >> 24 ) ) ;
                    chk_ba.Add( (Byte)( val2 >> 24 ) ) ;
                    chk_ba.Add( (Byte)( val1 >> 16 ) ) ;
                    chk_ba.Add( (Byte)( val2 >>  8 ) ) ;
                    chk_ba.Add( (Byte)( val1 >>  0 ) ) ;
                    chk_ba.Add( (Byte)( val2 >> 16 ) ) ;
                    chk_ba.Add( (Byte)( val1 >>  8 ) ) ;
                    chk_ba.Add( (Byte)( val2 >>  0 ) ) ;
                    int count = chk_ba.Count ;
                    UInt64 seed = 0 ;
                    // Each byte is added, then mixed by an add of itself shifted left by 20 and an
                    // xor with itself shifted right by 12. Overflow wraps within UInt64. Each
                    // buffer byte is zeroed once it has been consumed.
                    for ( int k = 0 ; k != count ; k++ )
                    {
                        seed  = seed + chk_ba[k] ;
                        seed  = seed + ( seed << 20 ) ;
                        seed  = seed ^ ( seed >>   12 ) ;
                        chk_ba[k] = 0 ;
                    }
                    // Final mixing rounds run once after all bytes.
                    seed  = seed + ( seed <<  6 ) ;
                    seed  = seed ^ ( seed >>   22 ) ;
                    seed  = seed + ( seed << 30 ) ;
                    wh = (Int64)( seed ) ;
                    // The result is xored with a fixed constant before being stored.
                    wh ^= -3671147683029125820L ;
                    keyHolder.es( wh ) ;
                }
                return wh ;
            }
        }
        //***********************************
        [MethodImpl( MethodImplOptions.NoInlining )]
        private static bool IsCallerValid()
        {
            if ( !CheckCallerFrame() ) { return false ; }
            return true ;
        }
        //***********************************
        [MethodImpl( MethodImplOptions.NoInlining )]
        static bool CheckCallerFrame()
        {
            // Frame 0 is this method, 1 is IsCallerValid, 2 is GetKey, and 3 is GetKey's caller.
            // The NoInlining attributes keep those frames in place.
            StackTrace st = new StackTrace() ;
            StackFrame sf = st.GetFrame(2 + 1) ;
            MethodBase method = sf != null ? sf.GetMethod() : null ;
            Type type = method != null ? method.DeclaringType : null ;
            // The check rejects a missing frame or method, a declaring type of
            // RuntimeMethodHandle, a null declaring type, or a type from another assembly.
            if ( type == typeof( RuntimeMethodHandle ) ) { return false ; }
            if ( type == null ) { return false ; }
            if ( type.Assembly != typeof( RuntimeKey ).Assembly ) { return false ; }
            return true ;
        }
        //***********************************
        private static int GetToken( Type type )
        {
            // Metadata tokens depend on the type's row in this assembly's metadata, so they change
            // when types are added or reordered.
            return type.MetadataToken ;
        }
        //***********************************
        private sealed class TokenMixer
        {
            internal TokenMixer() { }
            [MethodImpl( MethodImplOptions.NoInlining )]
            internal static int Compute()
            { 
                // Combines the tokens of TokenMixer, TokenSourceE, TokenSourceA and TokenSourceC
                // (xored with a constant) together with TokenSourceE.fb() through the aj helpers.
                return RuntimeKey.aj.eu( RuntimeKey.GetToken( typeof( RuntimeKey.TokenMixer ) ), RuntimeKey.aj.ew( RuntimeKey.aj.ev( RuntimeKey.GetToken( typeof( RuntimeKey.TokenSourceE ) ), RuntimeKey.GetToken( typeof( RuntimeKey.TokenSourceA ) ) ), RuntimeKey.aj.ew( RuntimeKey.GetToken( typeof( RuntimeKey.TokenSourceC ) ) ^ 581895552, RuntimeKey.TokenSourceE.fb() ) ) ) ;
            }
        }
        private sealed partial class TokenSourceA
        {
            internal TokenSourceA() { }
        }
        /// <summary>
        /// The nested types from TokenSourceB through TokenSourceD declare only a constructor, but
        /// their position in metadata can shift the tokens read for the other nested types.
        /// </summary>
        private sealed class TokenSourceB
        {
            internal TokenSourceB() { }
        }
        private sealed class TokenSourceC
        {
            internal TokenSourceC() { }
        }
        private sealed class TokenSourceD
        {
            internal TokenSourceD() { }
        }
        private sealed partial class TokenSourceE
        {
            internal TokenSourceE() { }
        }
    }
}
