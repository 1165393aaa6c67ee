using System;
using System.Windows.Media.Imaging;

namespace WebCrawler.Models
{
  /// <summary>
  /// A project entry of the project menu; Header is the site URL, and Icon is an Image control
  /// showing BitmapImage, both null when the project has no icon.
  /// </summary>
  public class CustomMenuItemModel
  {
    public Guid Id { get; set; }
    public string Header { get; set; }
    public BitmapImage BitmapImage { get; set; }
    public object Icon { get; set; }
  }
}
