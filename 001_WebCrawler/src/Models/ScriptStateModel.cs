namespace WebCrawler.Models
{
  /// <summary>
  /// Only one of the three states is current at a time; Stopping keeps IsRunning true until Stopped
  /// is called.
  /// </summary>
  public class ScriptStateModel
  {
    public bool IsRunning { get; private set; }
    public bool IsStopping { get; private set; }
    public bool IsStopped { get; private set; }

    public void Running()
    {
      IsRunning = true;
      IsStopping = false;
      IsStopped = false;
    }

    public void Stopping()
    {
      IsRunning = true;
      IsStopping = true;
      IsStopped = false;
    }

    public void Stopped()
    {
      IsRunning = false;
      IsStopping = false;
      IsStopped = true;
    }
  }
}
