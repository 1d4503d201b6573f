/*
 * Holds the header and body element names and the XML namespace used by the compression encoding,
 * plus the enum that selects GZip or Deflate.
 */
namespace ELRETRA.MessageEncoding.Extension
{
  public static class Constants
  {
    public const string CompressionMessageHeader = "Compression";
    public const string CompressionMessageBody = "CompressedBody";

    public const string Namespace = "http://www.vendor.example/compression";

  }

  /// <summary>
  /// GZip is 0 and Deflate is 1 by default, so reordering the members changes any stored or
  /// transmitted numeric value.
  /// </summary>
  public enum CompressionAlgorithm
  {
    GZip,
    Deflate
  }

}
