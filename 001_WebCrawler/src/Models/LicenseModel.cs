using System;

namespace WebCrawler.Models
{
  #region Основные модели
  public class LicenseModel
  {
    public string Key { get; set; }
    public string Code { get; set; }
    public DateTime EndDate { get; set; }
  }
  #endregion


  #region Модели запроса и ответа
  public class LicenseRequestModel
  {
    /// <summary>
    /// The key is sent as a number in the request but kept as a string in LicenseModel.
    /// </summary>
    public long Key { get; set; }
    public string Code { get; set; }
    public string DeviceCode { get; set; }
    public string Version { get; set; }
  }

  public class LicenseResponseModel
  {
    /// <summary>
    /// Stays UnknownError unless the response sets a status.
    /// </summary>
    public LicenseResponseStatus Status { get; set; } = LicenseResponseStatus.UnknownError;
    public string Token { get; set; }
    public DateTime EndDate { get; set; }
  }
  #endregion
}
