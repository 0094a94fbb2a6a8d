/*
 * Holds one source file's path, name and list of page records, and raises property-change
 * notifications when PageInfos, FileName or FilePath is replaced. AllPagesRendered and AllCopied
 * are worked out from the pages on every read. AddPage appends without any notification, so Update
 * has to be called before bindings re-read AllCopied. Equality and hash codes use the path, the
 * name and the page list reference.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Merger
{
  public class FileInfo : PropertyChangedBase, IFileInfo
  {
    private List<IPageInfo> _pageInfos;
    private string _filePath;
    private string _fileName;

    public FileInfo(string filePath, string fileName)
    {
      PageInfos = new List<IPageInfo>();
      FilePath = filePath;
      FileName = fileName;
    }

    /// <summary>
    /// True for an empty list, because All over no items is true.
    /// </summary>
    public bool AllPagesRendered => PageInfos.All(p => p.ImgPath != null);

    public List<IPageInfo> PageInfos
    {
      get { return _pageInfos; }
      set
      {
        _pageInfos = value;
        NotifyOfPropertyChange(nameof(PageInfos));
      }
    }

    public bool AllCopied
    {
      get
      {
        // Unlike AllPagesRendered, an empty list gives false here.
        if (PageInfos.Count > 0)
          return PageInfos.All(p => p.Copied);
        return false;
      }
    }

    public string FileName
    {
      get { return _fileName; }
      set
      {
        _fileName = value;
        NotifyOfPropertyChange(nameof(FileName));
      }
    }

    public string FilePath
    {
      get { return _filePath; }
      set
      {
        _filePath = value;
        NotifyOfPropertyChange(nameof(FilePath));
      }
    }

    /// <summary>
    /// The file's print version, when the document has one; otherwise null.
    /// </summary>
    public string PrintVersionFilePath { get; set; }

    public void AddPage(IPageInfo pageInfo)
    {
      PageInfos.Add(pageInfo);
    }

    /// <summary>
    /// List.Equals compares references, so two instances holding equal pages in different lists are
    /// not equal.
    /// </summary>
    public override bool Equals(object obj)
    {
      var fileInfo = obj as FileInfo;

      if (fileInfo == null)
        return false;

      return
        (_filePath.Equals(fileInfo.FilePath) &&
        (_fileName.Equals(fileInfo.FileName)))
        && _pageInfos.Equals(fileInfo.PageInfos);
    }

    protected bool Equals(FileInfo other)
    {
      return Equals(_pageInfos, other._pageInfos) && string.Equals(_filePath, other._filePath) && string.Equals(_fileName, other._fileName);
    }

    /// <summary>
    /// Multiplying by 397 and then XOR-ing mixes the three hashes; unchecked lets the products wrap
    /// on overflow instead of throwing.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        var hashCode = (PageInfos != null ? PageInfos.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (FilePath != null ? FilePath.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (FileName != null ? FileName.GetHashCode() : 0);
        return hashCode;
      }
    }

    public void Update()
    {
      NotifyOfPropertyChange(nameof(AllCopied));
    }

    /// <summary>
    /// Joins with a backslash, e.g. path "dir" and name "a.xps" give "dir\a.xps".
    /// </summary>
    public override string ToString()
    {
      return _filePath + "\\" + _fileName;
    }
  }
}
