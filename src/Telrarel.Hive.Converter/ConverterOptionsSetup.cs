/*
 * Copies the EnableAbfCompatibleMode flag from InternalOption into CommonOption on request.
 */
using Telrarel.Hive.Converter;
using Telrarel.Hive.Converter.Internal;

internal sealed class ConverterOptionsSetup
{
  public ConverterOptionsSetup()
  {
  }

  public static void ApplyAbfCompatibility()
  {
    CommonOption.EnableAbfCompatibleMode = InternalOption.EnableAbfCompatibleMode;
  }
}
