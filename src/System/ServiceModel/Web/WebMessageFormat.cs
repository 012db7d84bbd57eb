/*
 * Message formats, with Json as the zero value and Xml 1.
 */
namespace System.ServiceModel.Web
{
  public enum WebMessageFormat
  {
    Json,
    Xml,
  }
}
