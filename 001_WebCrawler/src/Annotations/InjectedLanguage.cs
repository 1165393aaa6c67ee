/*
 * Names five languages, numbered from zero in declaration order, CSS through XML.
 */
namespace WebCrawler.Annotations
{
  public enum InjectedLanguage
  {
    CSS,
    HTML,
    JAVASCRIPT,
    JSON,
    XML
  }
}
