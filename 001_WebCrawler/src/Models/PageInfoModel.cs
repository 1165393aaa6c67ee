using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WebCrawler.Helpers;
using WebCrawler.Models.Project;


namespace WebCrawler.Models
{
  /// <summary>
  /// Details panel for one page, bound to the UI through property change notifications.
  /// </summary>
  public class PageInfoModel : ObservableObject
  {
    private int _ErrorCount = 0;


    #region Основное
    public Guid Id { get { return _Id; } set { _Id = value; OnPropertyChanged(nameof(Id)); } }
    private Guid _Id = Guid.Empty;

    public List<string> PresentInPages { get { return _PresentInPages; } set { _PresentInPages = value; OnPropertyChanged(nameof(PresentInPages)); } }
    private List<string> _PresentInPages = [];

    public List<string> UrlListInPage { get { return _UrlListInPage; } set { _UrlListInPage = value; OnPropertyChanged(nameof(UrlListInPage)); } }
    private List<string> _UrlListInPage = [];

    public ObservableCollection<ProjectRedirectItemModel> RedirectList { get; set; } = [];

    public List<KeyValuePair<string, string>> IdenticalPages { get { return _IdenticalPages; } set { _IdenticalPages = value; OnPropertyChanged(nameof(IdenticalPages)); } }
    private List<KeyValuePair<string, string>> _IdenticalPages = [];

    public List<AlertItemModel> Errors { get { return _Errors; } set { _Errors = value; OnPropertyChanged(nameof(Errors)); } }
    private List<AlertItemModel> _Errors = [];
    public int ErrorCount { get { return _ErrorCount; } set { _ErrorCount = value; OnPropertyChanged(nameof(ErrorCount)); } }
    #endregion

    #region Вкладки
    public int SelectedTab { get; set; } = -1;
    public void RefreshSelectedTab()
    {
      // Each step skips a tab whose list is empty, moving to the next one; after tab 4 it falls to
      // -1, and -1 restarts at 0 only if some list has items. So with all lists empty the chain
      // ends at -1 without looping.
      if (SelectedTab == 0 && PresentInPages?.Count == 0) { SelectedTab = 1; RefreshSelectedTab(); return; }
      if (SelectedTab == 1 && UrlListInPage?.Count == 0) { SelectedTab = 2; RefreshSelectedTab(); return; }
      if (SelectedTab == 2 && _IdenticalPages?.Count == 0) { SelectedTab = 3; RefreshSelectedTab(); return; }
      // Tab 3 is judged by the error count, not by the Errors list, so ErrorCount must be kept in
      // step with Errors.
      if (SelectedTab == 3 && _ErrorCount == 0) { SelectedTab = 4; RefreshSelectedTab(); return; }
      if (SelectedTab == 4 && RedirectList?.Count == 0) { SelectedTab = -1; RefreshSelectedTab(); return; }
      if (SelectedTab == -1 && (PresentInPages?.Count > 0 || UrlListInPage?.Count > 0 || IdenticalPages?.Count > 0 || _ErrorCount > 0 || RedirectList?.Count > 0)) { SelectedTab = 0; RefreshSelectedTab(); return; }

      OnPropertyChanged(nameof(SelectedTab));
    }
    #endregion

    public void ClearAll()
    {
      Id = Guid.Empty;

      // The old list is emptied before a new one is assigned, so any holder of the old reference
      // also sees it empty.
      _PresentInPages.Clear();
      PresentInPages = [];

      _UrlListInPage.Clear();
      UrlListInPage = [];

      RedirectList.Clear();

      _IdenticalPages.Clear();
      IdenticalPages = [];

      _Errors.Clear();
      Errors = [];
      ErrorCount = 0;

      SelectedTab = -1;
      // With SelectedTab at -1 and every list now empty, this only raises the change notification.
      RefreshSelectedTab();

      GC.Collect();
    }
  }
}
