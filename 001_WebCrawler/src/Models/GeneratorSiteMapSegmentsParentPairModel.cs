namespace WebCrawler.Models
{
  /// <summary>
  /// Pairs a segment hash sequence with the tree node already made for it, used to attach child
  /// items.
  /// </summary>
  public class GeneratorSiteMapSegmentsParentPairModel
  {
    public int[] Segments { get; set; }
    public GeneratorSiteMapItemModel Parent { get; set; }
  }
}
