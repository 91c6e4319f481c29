/*
 * Implements the main viewer window. It reads image rows from an SQLite file chosen in a selection
 * dialog and builds one thumbnail canvas per row in a horizontally scrolling small view. Clicking
 * a thumbnail builds a second set of scaled canvases for a large view. Each view keeps the index
 * of its leftmost visible column or picture (_posSml, _posLrg), which the Next/Previous buttons
 * and slider1 move, and SetSmallImage/SetLargeImage decode image bytes only near that index and
 * drop the rest. When the group is CC.STR_THUMB, the small view lists one image per group, and
 * clicking one loads that group. A row of color swatches sets and persists the background color.
 */
namespace SolriRen
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SQLite;
  using System.IO;
  using System.Reflection;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using SolriRen.Properties;
  using SF  = System.Windows.Forms;

  /// <summary>
  /// W00_Main.xaml の相互作用ロジック
  /// </summary>
  public partial class W00_Main : Window
  {
    /// <summary>
    /// Layout margins in pixels; the _L variants space the pictures of the large view, the others
    /// frame the small thumbnail grid.
    /// </summary>
    private const int   MARGIN_BOTTOM = 10;
    private const int   MARGIN_LEFT   = 50;
    private const int   MARGIN_LEFT_L =  8; // LargeMode
    private const int   MARGIN_RIGHT  = 50;
    private const int   MARGIN_RIGHT_L=  8; // LargeMode
    private const int   MARGIN_TOP    = 10;
    /// <summary>
    /// Horizontal pitch of one small-view column; a column holds one landscape thumbnail or two
    /// portrait ones, the second shifted right by half of this pitch.
    /// </summary>
    private const int   SPC_H_SML     = 196; // 98+98
    /// <summary>
    /// Vertical pitch of one small-view row; with the 130-pixel thumbnail height this leaves 8
    /// pixels between rows.
    /// </summary>
    private const int   SPC_V_SML     = 138;
    private const string AP_NAME      = "MyViewerExXP";
    /// <summary>
    /// Column names of ImgTbl read by GetDataList and GetGroupList when turning rows into PData.
    /// </summary>
    private const string CM_GP        = "fgroup";
    private const string CM_HT        = "height";
    private const string CM_ID        = "id";
    private const string CM_IM        = "fimage";
    private const string CM_NM        = "fname";
    private const string CM_RT        = "whratio";
    private const string CM_WD        = "width";
    /// <summary>
    /// Only used to make txtVisibleBtn non-empty, which disables btnFile through
    /// txtVisibleBtn_TextChanged.
    /// </summary>
    private const string STR_TRU      = "true";
    /// <summary>
    /// Title shown at start-up and again after btnClearImage_Click.
    /// </summary>
    private readonly string TITLE_DEF = AP_NAME +"  Ver."+ Assembly.GetExecutingAssembly().GetName().Version.ToString();
    /// <summary>
    /// True until a file has loaded with rows, and again after clearing; it makes btnOpenFile_Click
    /// reload even when the same file and group are chosen.
    /// </summary>
    private bool          _cleared    = true;
    /// <summary>
    /// Set once CreatePCanvasLarge has built the large canvases for the current list;
    /// ClearPhotoCanvas resets it so they are rebuilt for new data.
    /// </summary>
    private bool          _createLrg;
    /// <summary>
    /// Bytes and name of the large picture last right-clicked, kept for PcvsLargeCMenu_Click; the
    /// bytes are released when the save dialog closes.
    /// </summary>
    private byte[]        _fimagel;
    private string        _fnamel     = string.Empty;
    /// <summary>
    /// Current group filter: CC.STR_ALL_GROUP reads every row and CC.STR_THUMB switches to the
    /// one-image-per-group list.
    /// </summary>
    private string        _group      = string.Empty;
    private string        _imgfile    = string.Empty;
    private Color         _colorCanvas;
    private ColorCanvas[] _ccvs;
    /// <summary>
    /// Number of small-view columns that fit the screen width; _prow is the number of rows that fit
    /// its height. Both are set in InitializeWindow.
    /// </summary>
    private int           _countCol;
    /// <summary>
    /// Index of the leftmost picture in the large view; _posSml is the leftmost column in the small
    /// view and _posMaxSml the last column index used.
    /// </summary>
    private int           _posLrg;
    private int           _posSml;
    private int           _posMaxSml;
    private int           _prow;
    /// <summary>
    /// Slider maxima of each view; switching view swaps slider1.Maximum between them, and
    /// _sliderSmallValue keeps the small slider position while the large view is shown.
    /// </summary>
    private int           _sliderLargeMaxValue;
    private int           _sliderSmallMaxValue;
    private int           _sliderSmallValue;
    private List<PData>   _lstData;
    /// <summary>
    /// Element i of each canvas array is built from _lstData[i], so the same index addresses the
    /// same picture in both views.
    /// </summary>
    private PCanvasLarge[] _pcLrg;
    private PCanvasSmall[] _pcSml;
    private View _view = View.Small;

    #region Private Classes
    // DataType
    private class PData
    {
      public byte[] Image    { get; set; }
      public double Ratio    { get; set; }
      public int    Height   { get; set; }
      /// <summary>
      /// Set to the loop index by GetDataList and GetGroupList, not to the table's id column;
      /// PcvsSmall_MouseLeftButtonDown uses it to index _pcLrg.
      /// </summary>
      public int    Id       { get; set; }
      public int    Width    { get; set; }
      public string FGroup   { get; set; }
      public string FName    { get; set; }
    }

    // PopLarge
    private class PCanvasLarge : Canvas
    {
      /// <summary>
      /// Bounds read CC.SCR_HOR and CC.SCR_VER when the canvas is constructed, so those must
      /// already be set by InitializeWindow.
      /// </summary>
      private readonly double MAX_WIDTH  = CC.SCR_HOR - MARGIN_LEFT_L - MARGIN_RIGHT_L;
      private readonly double MAX_HEIGHT = CC.SCR_VER - 80 - 32 - MARGIN_TOP - MARGIN_BOTTOM;
      private bool           _filled;
      private byte[]         _fimage;
      private Image          _image;
      private int            _id;
      private int            _position;
      private PData          _pd;
      private string         _fname = string.Empty;

      public PCanvasLarge(PData pd)
      {
        _pd = pd;
        InitializeClass();
      }

      #region Property
      public bool Filled { get { return _filled; } }
      public byte[] FImage { get { return _fimage; } }
      public int Id { get { return _id; } }
      public int Position { get { return _position; } set { _position = value; } }
      public string FName { get { return _fname; } set { _fname = value; } }
      #endregion

      #region Method
      /// <summary>
      /// Decodes the stored bytes only when called, so pictures outside the visible range hold no
      /// decoded bitmap; the image is stretched to the canvas size fixed in InitializeClass.
      /// </summary>
      public void AddImage()
      {
        BitmapImage bmp = CC.GetBitmapImageFromByteArray(_fimage);

        _image                = new Image();
        _image.Width          = this.Width;
        _image.Height         = this.Height;
        _image.Stretch        = Stretch.Fill;
        _image.Source         = bmp;

        this.Children.Add(_image);
        _filled = true;
      }

      /// <summary>
      /// Detaches the Image and drops the reference so its bitmap can be reclaimed; Filled lets
      /// SetLargeImage skip redundant calls.
      /// </summary>
      public void RemoveImage()
      {
        this.Children.Remove(_image);
        _image  = null;
        _filled = false;
      }
      #endregion

      #region Private Method
      /// <summary>
      /// Scales down to fit MAX_WIDTH by MAX_HEIGHT, keeping the aspect ratio and never enlarging.
      /// For example, with bounds 1000x500 a 1600x1200 picture gives ratioW 1.6 and ratioH 2.4, so
      /// the canvas becomes 666x500. A picture smaller in both directions keeps ratio 1 and its own
      /// size.
      /// </summary>
      private void InitializeClass()
      {
        _id                   =  _pd.Id;
        _fimage               =  _pd.Image;
        double ratioW         = _pd.Width  / MAX_WIDTH;
        double ratioH         = _pd.Height / MAX_HEIGHT;
        double ratio          = Math.Max(ratioW , ratioH);

        if (ratioW < 1 && ratioH < 1)
        { ratio = 1; }

        this.Width            = Math.Floor(_pd.Width  / ratio);
        this.Height           = Math.Floor(_pd.Height / ratio);
        this.Background       = new SolidColorBrush(Colors.LightGray);
      }
      #endregion
    }

    private class PCanvasSmall : Canvas
    {
      /// <summary>
      /// All thumbnails are 130 high; the width depends on orientation, so two portrait thumbnails
      /// fit in the width of one landscape one.
      /// </summary>
      private const int    HEIGHT     = 130;
      private const int    WD_LD      = 188;
      private const int    WD_PT      = 90; // portrait
      private bool           _filled;
      private bool           _port;
      private byte[]         _fimage;
      private Image          _image;
      private int            _id;
      private int            _position;
      private PData          _pd;
      private string         _fgroup    = string.Empty;

      public PCanvasSmall(PData pd)
      {
        _pd = pd;
        InitializeClass();
      }

      #region Property
      public bool Filled { get { return _filled; } }
      public bool Port   { get { return _port; } }
      public int Id      { get { return _id; } }
      public int Position { get { return _position; } set { _position = value; } }
      public string FGroup { get { return _fgroup; } }
      #endregion

      #region Method
      /// <summary>
      /// Same on-demand decoding as the large canvas, driven by SetSmallImage.
      /// </summary>
      public void AddImage()
      {
        BitmapImage bmp = CC.GetBitmapImageFromByteArray(_fimage);

        _image                = new Image();
        _image.Width          = this.Width;
        _image.Height         = this.Height;
        _image.Stretch        = Stretch.Fill;
        _image.Source         = bmp;

        this.Children.Add(_image);
        _filled = true;
      }

      public void RemoveImage()
      {
        this.Children.Remove(_image);
        _image  = null;
        _filled = false;
      }
      #endregion

      #region Private Method
      private void InitializeClass()
      {
        _id                   = _pd.Id;
        _fgroup               = _pd.FGroup;
        _fimage               = _pd.Image;
        this.Height           = HEIGHT;

        // A square picture counts as landscape.
        if (_pd.Height <= _pd.Width)
        { // Landscape
          this.Width          = WD_LD;
        }
        else
        { // Portrait
          this.Width          = WD_PT;
          _port               = true;
        }

        this.Background       = new SolidColorBrush(Colors.LightGray);
      }
      #endregion

    }

    /// <summary>
    /// Selects which scroll viewer is shown; the navigation buttons, the slider handler and
    /// ShowTblPosition branch on it.
    /// </summary>
    private enum View { Large, Small }
    #endregion

    public W00_Main()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Dims the main grid while the modal dialog is open and restores the current background
    /// afterwards.
    /// </summary>
    private void btnFile_Click(object sender, RoutedEventArgs e)
    {
      var dlg                 = new W10_ImageFile();
      grdMain.Background      = CC.BRS_BG_HIDE;
      dlg.ShowDialog();
      grdMain.Background      = CC.BRS_BG_MAIN;
    }

    private void btnMinimize_Click(object sender, RoutedEventArgs e)
    {
      this.WindowState        = WindowState.Minimized;
    }

    /// <summary>
    /// Only acts in the small view; the file is reloaded only when the view was cleared or the
    /// chosen group or file differs from what is loaded.
    /// </summary>
    private void btnOpenFile_Click(object sender, RoutedEventArgs e)
    {
      if (_view != View.Small){ return; }

      var dlg                 = new W20_SelectFile();
      grdMain.Background      = CC.BRS_BG_HIDE;

      if (dlg.ShowDialog() == true)
      {
        string group          = dlg.Group;

        if (_cleared || (group != _group) || (dlg.FileName != _imgfile))
        {
          pageTitle.Text        = "ファイル読み出し中...";
          this.Cursor           = Cursors.Wait;

          // ClearPhotoCanvas also empties _group, which is why the dialog's group is assigned
          // again below.
          ClearPhotoCanvas();
          DoEvents.Go();

          _posMaxSml            = 0;
          _group                = dlg.Group;
          _imgfile              = dlg.FileName;
          bool          result  = true;
          // result turns false when the file or group yields no rows, and then no images are
          // shown.
          CreatePCanvasSmall(ref result);
          _posSml               = 0;
          slider1.Value         = 0;

          if (result)
          {
            SetSmallImage();
            cvsAppBar.Visibility= Visibility.Collapsed;
            ShowTblPosition();
            // A non-empty text disables btnFile while images are loaded.
            txtVisibleBtn.Text  = STR_TRU;
            _cleared            = false;
          }
          else
          { CC.ShowMsg("このファイル(グループ)には画像データはありません。", CC.EXC); }

          // In group-list mode the title shows only the file, otherwise the file and group.
          if (_group == CC.STR_THUMB)
          { pageTitle.Text      = "[" + _imgfile + "] グループ一覧"; }
          else
          { pageTitle.Text      = "[" + _imgfile + "]-[" + _group + "]"; }

          this.Cursor           = Cursors.Arrow;
        }
      }

      grdMain.Background      = CC.BRS_BG_MAIN;
    }

    private void ColorCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      ColorCanvasMouseDown((ColorCanvas)sender);
    }

    private void cvsAppBar_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      cvsAppBar.Visibility    = Visibility.Collapsed;
    }

    /// <summary>
    /// Any left click on a large picture returns to the small view and restores the slider range
    /// and position saved when the large view was entered.
    /// </summary>
    private void PcvsLarge_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      ChangeViewer(true);
      slider1.Maximum         = _sliderSmallMaxValue;
      slider1.Value           = _sliderSmallValue;
      ShowTblPosition();
      tblFName.Text           = string.Empty;
    }

    /// <summary>
    /// Builds a new one-item menu on each right click and remembers this picture's name and bytes
    /// for the save handler.
    /// </summary>
    private void PcvsLarge_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      var pc                  = (PCanvasLarge)sender;
      pc.ContextMenu          = new ContextMenu();
      this._fnamel            = pc.FName;
      this._fimagel           = pc.FImage;

      pc.ContextMenu.FontFamily=CC.FNTFAM;
      var menuItem            = new MenuItem();
      menuItem.Header         = "名前をつけて保存";
      menuItem.FontSize       = 18;
      menuItem.Click          += new RoutedEventHandler(PcvsLargeCMenu_Click);
      pc.ContextMenu.Items.Add(menuItem);
    }

    /// <summary>
    /// Starts in the last folder used, or CC.DEF_FLD if that folder no longer exists; an empty err
    /// from CC.SaveAsJpgFile counts as success, and only then is the folder stored in settings.
    /// </summary>
    private void PcvsLargeCMenu_Click(object sender, RoutedEventArgs e)
    {
      using (var sfd                  = new SF.SaveFileDialog())
      {
        sfd.Filter                    = "JPEGファイル|*.jpg";
        sfd.FileName                  = this._fnamel;
        string dir                    = Settings.Default.W00SaveFolder;
        if (!Directory.Exists(dir)){ dir = CC.DEF_FLD ;}
        sfd.InitialDirectory          = dir;

        if (sfd.ShowDialog() == SF.DialogResult.OK)
        {
          string fname                = sfd.FileName;
          string          err         = string.Empty;
          CC.SaveAsJpgFile(this._fimagel, fname, out err);

          if (err.Length == 0)
          {
            Settings.Default.W00SaveFolder  = Path.GetDirectoryName(fname);
            Settings.Default.Save();
            CC.ShowMsg("OK" , CC.INF);
          }
          else
          {
            CC.ShowMsg(err, CC.EXC);
          }
        }
        // Runs whether or not the dialog was confirmed.
        this._fimagel                 = null;
      }
    }

    /// <summary>
    /// In the group list a click loads the clicked group into the small view. Otherwise it switches
    /// to the large view, builds the large canvases on first use, and puts the clicked picture at
    /// the left edge.
    /// </summary>
    private void PcvsSmall_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      var pc                  = (PCanvasSmall)sender;

      if (_group == CC.STR_THUMB)
      {
        string group          = pc.FGroup;

        pageTitle.Text        = "ファイル読み出し中...";
        this.Cursor           = Cursors.Wait;

        ClearPhotoCanvas();
        DoEvents.Go();

        _group                = group;
        bool          result  = true;
        CreatePCanvasSmall(ref result);
        _posSml               = 0;
        slider1.Value         = 0;

        if (result)
        {
          SetSmallImage();
          cvsAppBar.Visibility= Visibility.Collapsed;
          ShowTblPosition();
          txtVisibleBtn.Text  = STR_TRU;
        }
        else
        { CC.ShowMsg("このファイル(グループ)には画像データはありません。", CC.EXC); }

        // Unlike btnOpenFile_Click, this keeps _cleared as it is and always shows file and group
        // in the title.
        pageTitle.Text        = "[" + _imgfile + "]-[" + _group + "]";
        this.Cursor           = Cursors.Arrow;

        return;
      }

      ChangeViewer(false);
      if (!_createLrg) { CreatePCanvasLarge(); }
      // pc.Id equals the index of the same row in _pcLrg, since both arrays are built in _lstData
      // order.
      _posLrg                 = pc.Id;
      // Position includes the leading margin, so subtracting it leaves that margin visible before
      // the picture.
      svwLarge.ScrollToHorizontalOffset(_pcLrg[_posLrg].Position - MARGIN_LEFT_L);
      SetLargeImage();
      // Kept so PcvsLarge_MouseLeftButtonDown can restore the small view's slider.
      _sliderSmallValue       = (int)slider1.Value;
      slider1.Maximum         = _sliderLargeMaxValue;
      // From here slider1 counts pictures instead of columns.
      slider1.Value           = _posLrg;
      cvsAppBar.Visibility    = Visibility.Collapsed;
      ShowTblPosition();
    }

    /// <summary>
    /// Right-clicking the small view toggles the app bar; any other visibility state is left
    /// unchanged.
    /// </summary>
    private void svwSmall_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (cvsAppBar.Visibility == Visibility.Collapsed)
      { cvsAppBar.Visibility  = Visibility.Visible; }
      else if (cvsAppBar.Visibility == Visibility.Visible)
      { cvsAppBar.Visibility  = Visibility.Collapsed; }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      InitializeWindow();
    }

    #region Private Method
    /// <summary>
    /// True when the OS major version is above 6, or 6 with a minor version other than 0; false
    /// below 6 and for 6.0.
    /// </summary>
    private bool IsWin78()
    {
      bool              result = true;
      OperatingSystem   os     = System.Environment.OSVersion;

      int majorVersion         = os.Version.Major;
      int minorVersion         = os.Version.Minor;

      if (majorVersion < 6)
      {
        result               = false;
      }
      else if (majorVersion == 6 && minorVersion == 0)
      {
        result               = false;
      }

      return result;
    }

    /// <summary>
    /// Largeの表示の、Index最大値を算出：_sliderLargeMaxValue
    /// </summary>
    /// <returns></returns>
    private int GetSliderLargeMaxValue()
    {
      // If the loop below ends without overflow, result stays at count minus one.
      int count               = _lstData.Count;
      int result              = count - 1;
      bool flag               = false;
      double                  wdthLrg = 0;
      // First pass sums widths from the left to learn whether the pictures overflow the screen; if
      // they all fit, 0 is returned.
      for (int i = 0; i < count; i++)
      {
        wdthLrg = wdthLrg + _pcLrg[i].Width;
        if (CC.SCR_HOR < wdthLrg + MARGIN_LEFT_L + MARGIN_RIGHT_L)
        {
          flag                = true;
          break;
        }
      }

      // 特殊：canvas幅が表示幅にすべて収まるケース
      if (flag)
      {
        // Second pass adds pictures from the right end, each with one margin, until they overflow,
        // and returns the index after the overflowing one. For example, with SCR_HOR 1000 and
        // widths 600, 600, 300, 300 it sums 308, then 616, then 1224 > 1000 at i = 3, giving
        // result 2, so the last start index shows pictures 2 and 3.
        wdthLrg               = _pcLrg[count - 1].Width + MARGIN_LEFT_L;
        for (int i = 2; i <= count; i++)
        {
          wdthLrg             = wdthLrg + _pcLrg[count-i].Width + MARGIN_LEFT_L;
          if (CC.SCR_HOR < wdthLrg + MARGIN_LEFT_L + MARGIN_RIGHT_L)
          {
            result            = count-i + 1;
            break;
          }
        }
      }
      else
      { result                = 0; }

      return result;
    }

    // ConnectStringを与えて、PDataのリストを構築
    private List<PData> GetDataList(string cnst)
    {
      List<PData> result        = new List<PData>();
      DataTable tbl             = new DataTable();

      using (SQLiteConnection con = new SQLiteConnection(cnst))
      {
        // SQL文作成
        string sql              = "SELECT id, fgroup, fname, width, height, whratio, fimage FROM ImgTbl";

        if (_group != CC.STR_ALL_GROUP)
        {
          sql                   = sql + " WHERE fgroup = @fgroup";
        }

        sql                     = sql + " ORDER BY fgroup, fname";

        using (var da           = new SQLiteDataAdapter(sql, con))
        {
          if (_group != CC.STR_ALL_GROUP)
          { da.SelectCommand.Parameters.AddWithValue("@fgroup", _group); }

          try
          {
            da.Fill(tbl);
          }
          catch (Exception exc)
          {
            string mess         = "このファイルは開くことができません。" + CC.NL + CC.NL + exc.Message;
            CC.ShowMsg(mess, CC.EXC);
          }
        }
      }

      if (0 < tbl.Rows.Count)
      {
        for (int i = 0; i < tbl.Rows.Count; i++)
        {
          var row               = tbl.Rows[i];

          var pd                = new PData()
          {
            Id                  = i,
            FGroup              = row[CM_GP].ToString(),
            FName               = row[CM_NM].ToString(),
            Width               = Convert.ToInt32(row[CM_WD]),
            Height              = Convert.ToInt32(row[CM_HT]),
            Ratio               = Convert.ToDouble(row[CM_RT]),
            Image               = (byte[])row[CM_IM]
          };

          result.Add(pd);
        }
      }

      return result;
    }

    /// <summary>
    /// Runs one query per distinct group and takes its first row by name as that group's thumbnail;
    /// Id is the group's index. The list is empty when the table has no groups.
    /// </summary>
    private List<PData> GetGroupList(string cnst)
    {
      var result              = new List<PData>();

      using (var con = new SQLiteConnection(cnst))
      {
        string sql            = "SELECT DISTINCT fgroup FROM ImgTbl";
        DataTable groupTbl    = new DataTable();

        using (var da0        = new SQLiteDataAdapter(sql, con))
        { da0.Fill(groupTbl); }

        int grpCount          = groupTbl.Rows.Count;
        if (grpCount == 0) { return result; }

        for (int i = 0; i < grpCount; i++)
        {
          sql                 = "SELECT id, fgroup, fname, width, height, whratio, fimage FROM ImgTbl" +
                                " WHERE fgroup = @fgroup"                                             +
                                " ORDER BY fname LIMIT 1";
          DataTable table     = new DataTable();

          using (var da       = new SQLiteDataAdapter(sql, con))
          {
            da.SelectCommand.Parameters.AddWithValue("@fgroup", groupTbl.Rows[i][0].ToString());
            da.Fill(table);
            if (0 < table.Rows.Count)
            {
              var data        = table.Rows[0];

              var pd          = new PData()
              {
                Id            = i,
                FGroup        = data[CM_GP].ToString(),
                FName         = data[CM_NM].ToString(),
                Width         = Convert.ToInt32(data[CM_WD]),
                Height        = Convert.ToInt32(data[CM_HT]),
                Ratio         = Convert.ToDouble(data[CM_RT]),
                Image         = (byte[])data[CM_IM]
              };

              result.Add(pd);
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Only swaps visibility and _view; callers set the slider range afterwards.
    /// </summary>
    private void ChangeViewer(bool toSmall)
    {
      if (toSmall)
      {
        _view                 = View.Small;
        svwSmall.Visibility   = Visibility.Visible;
        svwLarge.Visibility   = Visibility.Collapsed;
      }
      else
      {
        _view                 = View.Large;
        svwSmall.Visibility   = Visibility.Collapsed;
        svwLarge.Visibility   = Visibility.Visible;
      }
    }

    /// <summary>
    /// Removes both canvas sets from their hosts and scrolls back to the start. It also empties
    /// _group and resets _createLrg, so callers must set _group again afterwards.
    /// </summary>
    private void ClearPhotoCanvas()
    {
      if (_pcLrg != null && 0 < _pcLrg.Length)
      {
        for (int i = 0; i < _pcLrg.Length; i++)
        { cvsLarge.Children.Remove(_pcLrg[i]); }

        _pcLrg                = null;
        svwLarge.ScrollToLeftEnd();
      }

      if (_pcSml != null && 0 < _pcSml.Length)
      {
        for (int i = 0; i < _pcSml.Length; i++)
        { cvsSmall.Children.Remove(_pcSml[i]); }

        _pcSml                = null;
        svwSmall.ScrollToLeftEnd();
      }

      tblPosition.Text        = string.Empty;
      _group                  = string.Empty;
      _createLrg              = false;
      slider1.Value           = 0;
      tblPosition.Text        = string.Empty;
      txtVisibleBtn.Clear();
    }

    /// <summary>
    /// Stores the swatch's SubColor as the shared main brush and in settings, marks it red and
    /// paints every other swatch white.
    /// </summary>
    private void ColorCanvasMouseDown(ColorCanvas ccvs)
    {
      // 選択されたコントロールを赤く塗りつぶして保存plus背景色変更
      CC.BRS_BG_MAIN                = new SolidColorBrush(ccvs.SubColor);
      grdMain.Background            = CC.BRS_BG_MAIN;
      Settings.Default.ColorBg      = CC.GetColorString(ccvs.SubColor);
      Settings.Default.Save();
      ccvs.Background               = new SolidColorBrush(Colors.Red);

      for (int i = 0; i < _ccvs.Length; i++)
      {
        try
        {
          if (_ccvs[i] != ccvs)
          { _ccvs[i].Background     = new SolidColorBrush(Colors.White); }
        }
        catch { }
      }
    }

    /// <summary>
    /// ラージモードの画像
    /// </summary>
    private void CreatePCanvasLarge()
    {
      // Lays out all pictures in one row at MARGIN_TOP, each followed by MARGIN_LEFT_L. For
      // example, widths 600 and 400 give lefts 8 and 616, a final position of 1024 and a canvas
      // width of 1040 unless the viewer is wider.
      int       position              = MARGIN_LEFT_L;
      _pcLrg                          = new PCanvasLarge[_lstData.Count];

      for (int i = 0; i < _lstData.Count; i++)
      {
        _pcLrg[i]                     = new PCanvasLarge(_lstData[i]);

        Canvas.SetLeft(_pcLrg[i], position);
        Canvas.SetTop(_pcLrg[i], MARGIN_TOP);
        _pcLrg[i].FName               = _lstData[i].FName;
        // Position is the left offset used for scrolling and by SetLargeImage.
        _pcLrg[i].Position            = position;

        _pcLrg[i].MouseLeftButtonDown += new MouseButtonEventHandler(PcvsLarge_MouseLeftButtonDown);
        _pcLrg[i].MouseRightButtonDown+= new MouseButtonEventHandler(PcvsLarge_MouseRightButtonDown);
        cvsLarge.Children.Add(_pcLrg[i]);

        position                      = position + (int)_pcLrg[i].Width + MARGIN_LEFT_L;
      }

      double    wdth                  = MARGIN_LEFT_L + position + MARGIN_RIGHT_L;
      cvsLarge.Width                  = svwLarge.Width < wdth ? wdth : svwLarge.Width;
      // Needs the widths set above, so it runs after the layout loop.
      _sliderLargeMaxValue            = GetSliderLargeMaxValue();

      _createLrg                      = true;
    }

    // スモールモードの画像
    private void CreatePCanvasSmall(ref bool result)
    {
      // The database path is built from CC parts and the file name chosen in the dialog.
      string          connString      = CC.PRE_CNST + CC.FILES_FOLDER  + _imgfile + CC.DB_EXT;

      _lstData                        = new List<PData>();
      if (_group == CC.STR_THUMB)
      { _lstData                      = GetGroupList(connString); }
      else
      { _lstData                      = GetDataList(connString); }
      if (_lstData.Count == 0)
      {
        result                        = false;
        return;
      }

      // posList counts grid slots filled column by column: left is posList / _prow * SPC_H_SML and
      // top is posList % _prow * SPC_V_SML. A portrait sets pendingPortrait without advancing, so
      // the next portrait shares the slot shifted right by half a pitch.
      int       posList               = 0;
      bool      pendingPortrait       = false;
      _pcSml                          = new PCanvasSmall[_lstData.Count];
      _posMaxSml                      = 0;

      for (int i = 0; i < _lstData.Count; i++)
      {
        _pcSml[i]                     = new PCanvasSmall(_lstData[i]);

        if ( pendingPortrait && _pcSml[i].Port)
        {
          Canvas.SetLeft(_pcSml[i], posList / _prow * SPC_H_SML + SPC_H_SML/2 + MARGIN_LEFT);
          Canvas.SetTop(_pcSml[i], posList % _prow * SPC_V_SML + MARGIN_TOP);
        }
        else
        {
          // A lone portrait followed by a landscape keeps its slot to itself.
          if (pendingPortrait) posList++;
          Canvas.SetLeft(_pcSml[i], posList / _prow * SPC_H_SML + MARGIN_LEFT);
          Canvas.SetTop(_pcSml[i] , posList % _prow * SPC_V_SML + MARGIN_TOP);
        }

        // Thumbnails record their column, which SetSmallImage compares with _posSml.
        _pcSml[i].Position            = posList / _prow;
        _pcSml[i].MouseLeftButtonDown+= new MouseButtonEventHandler(PcvsSmall_MouseLeftButtonDown);
        _posMaxSml                    = Math.Max(_posMaxSml, posList / _prow);
        cvsSmall.Children.Add(_pcSml[i]);

        // Example with _prow 3 and pictures P, P, L, P, L: the first two portraits share slot 0, L
        // takes slot 1, the third P takes slot 2 alone, and the final L moves to slot 3, which is
        // column 1, row 0.
        if (_pcSml[i].Port)
        {
          // A portrait in the last position still advances posList so the width below counts its
          // column.
          if (i == _lstData.Count -1) 
          { posList       = posList + 1; }
          else if (pendingPortrait)
          {
            posList       = posList + 1;
            pendingPortrait = false;
          }
          else
          { pendingPortrait = true; }
        }
        else
        {
          posList         = posList + 1;
          pendingPortrait = false;
        }
      }

      // Number of columns is (posList - 1) / _prow + 1; for posList 4 and _prow 3 that gives 2
      // columns and a width of 50 + 392 + 50 = 492.
      double                          wdth  = MARGIN_LEFT + (((posList -1)/ _prow) + 1) * SPC_H_SML + MARGIN_LEFT;
      cvsSmall.Width      = svwSmall.Width < wdth ? wdth : svwSmall.Width;
      // For _posMaxSml 10 and _countCol 8 this gives 4. It can be negative when there are few
      // columns, which ShowTblPosition clamps to 0.
      _sliderSmallMaxValue            = _posMaxSml - _countCol + 2;
      slider1.Maximum                 = _sliderSmallMaxValue;
    }

    private void InitializeWindow()
    {
      _colorCanvas                    = CC.GetColor(Settings.Default.ColorBg);
      CC.BRS_BG_MAIN                  = new SolidColorBrush(_colorCanvas);
      grdMain.Background              = CC.BRS_BG_MAIN;
      tblPosition.Text                = string.Empty;
      tblFName.Text                   = string.Empty;

      // When IsWin78 returns true, navigation controls are hidden and no screen sizes are set, so
      // no layout values exist afterwards.
      if (this.IsWin78())
      {
        cvsAppBar.Visibility          = Visibility.Collapsed;
        btnNext.Visibility            = Visibility.Collapsed;
        btnPrevious.Visibility        = Visibility.Collapsed;
        btnMinimize.Visibility        = Visibility.Collapsed;
        slider1.Visibility            = Visibility.Collapsed;
        pageTitle.Text                = "使用するＯＳが不適切です。";
        string          msg           = "Windows XP または Vista を使用してください。";

        CC.ShowMsg(msg, CC.EXC);
      }
      else
      {
        pageTitle.Text                = TITLE_DEF;
        System.Drawing.Rectangle screenRect = SF.Screen.PrimaryScreen.Bounds;
        // These screen sizes are shared through CC and read later by PCanvasLarge and the image
        // range checks.
        CC.SCR_HOR                    = screenRect.Width;
        CC.SCR_VER                    = screenRect.Height;
        this.svwSmall.Width           = CC.SCR_HOR;
        this.svwSmall.Height          = CC.SCR_VER - 80;
        stcPnl1.Width                 = CC.SCR_HOR;
        slider1.Width                 = CC.SCR_HOR - btnPrevious.Width - btnNext.Width;

        this.cvsSmall.Height          = svwSmall.ActualHeight;
        this.svwLarge.Width           = CC.SCR_HOR;
        this.svwLarge.Height          = CC.SCR_VER - 80;
        this.cvsLarge.Height          = svwLarge.ActualHeight;

        // For a 1920x1080 screen: _countCol = 1828 / 196 + 1 = 10 and _prow = 948 / 138 = 6.
        _countCol                     = ((CC.SCR_HOR - MARGIN_LEFT - MARGIN_RIGHT + 8) / SPC_H_SML) +1;
        _prow                         = (CC.SCR_VER - 80 - 32 - MARGIN_TOP - MARGIN_BOTTOM) / SPC_V_SML;

        PutColorCanvas();
      }
    }

    // ccvs配置
    private void PutColorCanvas()
    {
      // One swatch per CC.COLOR_ARRAY entry, placed in a row from x = 20 with 10-pixel gaps; the
      // swatch matching the saved color starts red.
      _ccvs                           = new ColorCanvas[CC.COLOR_ARRAY.Length];
      for (int i = 0; i < CC.COLOR_ARRAY.Length; i++)
      {
        _ccvs[i]                      = new ColorCanvas(CC.COLOR_ARRAY[i]);
        if (CC.COLOR_ARRAY[i] == _colorCanvas)
        { _ccvs[i].Background         = new SolidColorBrush(Colors.Red); }
        Canvas.SetLeft(_ccvs[i], 20 + (_ccvs[i].Width + 10) * i);
        Canvas.SetTop(_ccvs[i], 13);
        _ccvs[i].MouseLeftButtonDown  += new MouseButtonEventHandler(ColorCanvas_MouseLeftButtonDown);
        cvsColor.Children.Add(_ccvs[i]);
      }
    }

    /// <summary>
    /// 表示範囲から出た画像はイメージを削除
    /// </summary>
    private void SetLargeImage()
    {
      // First clamps _posLrg to the largest start index. Images are kept from one picture before
      // _posLrg through every picture whose left offset lies less than a screen width beyond the
      // right edge of that picture; all others lose their images.
      if (_pcLrg == null || _pcLrg.Length == 0)
      {
        _posLrg               = 0;
        return;
      }

      if (_sliderLargeMaxValue < _posLrg)
      {
        _posLrg               = _sliderLargeMaxValue;
      }

      int posLrg              = 0;
      if (0 < _posLrg)
      { posLrg                = _posLrg - 1; }

      for (int i = 0; i < _pcLrg.Length; i++)
      {
        // Id equals the array index, so this compares indices directly.
        if (_pcLrg[i].Id < posLrg) // 左端より左の写真?
        {
          if (_pcLrg[i].Filled)
          { _pcLrg[i].RemoveImage(); }
        }
        else if (_pcLrg[i].Position - _pcLrg[posLrg].Position - _pcLrg[posLrg].Width < CC.SCR_HOR)
        {
          if (!_pcLrg[i].Filled)
          { _pcLrg[i].AddImage(); }
        }
        else
        {
          if (_pcLrg[i].Filled)
          { _pcLrg[i].RemoveImage(); }
        }
      }
    }

    /// <summary>
    /// 表示範囲から出た画像はイメージを削除
    /// </summary>
    private void SetSmallImage()
    {
      if (_pcSml == null || _pcSml.Length == 0)
      {
        _posSml               = 0;
        return;
      }

      // Keeps images for columns _posSml - 1 through _posSml + _countCol, one spare column on each
      // side; with _posSml 5 and _countCol 10 that is columns 4 to 15.
      int posSml              = 0;
      if (0 < _posSml)
      { posSml                = _posSml - 1; }

      for (int i = 0; i < _pcSml.Length; i++)
      {
        if ((_pcSml[i].Position < posSml) ||
           (_posSml + _countCol < _pcSml[i].Position))
        { // 左端より左の写真?
          if (_pcSml[i].Filled)
          { _pcSml[i].RemoveImage(); }
        }
        else if(!_pcSml[i].Filled)
        { _pcSml[i].AddImage(); }
      }

      // Forces a collection so the bitmaps just dropped are reclaimed at once.
      GC.Collect();
    }

    private void txtVisibleBtn_TextChanged(object sender, TextChangedEventArgs e)
    {
      btnFile.IsEnabled       = (0 == txtVisibleBtn.Text.Length);
    }

    private void btnNext_Click(object sender, RoutedEventArgs e)
    {
      // Small
      if (_view == View.Small)
      {
        // Allows advancing until _posSml reaches _posMaxSml - _countCol + 2, the value of
        // _sliderSmallMaxValue.
        if (_posSml <= _posMaxSml - _countCol + 1)
        {
          _posSml             = _posSml + 1;
          // Small scrolling is a whole number of column pitches from the start.
          svwSmall.ScrollToHorizontalOffset(SPC_H_SML * _posSml);
          SetSmallImage();
          slider1.Value       = _posSml;
        }
      }
      // Large
      else
      {
        // In the large view slider1.Maximum holds _sliderLargeMaxValue.
        if (_posLrg < slider1.Maximum)
        {
          _posLrg             = _posLrg + 1;
          svwLarge.ScrollToHorizontalOffset(_pcLrg[_posLrg].Position - MARGIN_LEFT_L);
          SetLargeImage();
          slider1.Value       = _posLrg;
        }
      }
    }

    private void btnPrevious_Click(object sender, RoutedEventArgs e)
    {
      // Small
      if (_view == View.Small)
      {
        if (0 < _posSml)
        {
          _posSml             = _posSml - 1;
          svwSmall.ScrollToHorizontalOffset(SPC_H_SML * _posSml);
          SetSmallImage();
          slider1.Value       = _posSml;
        }
      }
      // Large
      else
      {
        if (0 < _posLrg)
        {
          _posLrg             = _posLrg - 1;
          svwLarge.ScrollToHorizontalOffset(_pcLrg[_posLrg].Position - MARGIN_LEFT_L);
          SetLargeImage();
          slider1.Value       = _posLrg;
        }
      }
    }

    private void btnExit_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Application.Current.Shutdown();
    }

    /// <summary>
    /// Resetting _cleared forces the next open to reload even the same file and group.
    /// </summary>
    private void btnClearImage_Click(object sender, RoutedEventArgs e)
    {
      ClearPhotoCanvas();
      _cleared                = true;
      pageTitle.Text          = TITLE_DEF;
    }

    /// <summary>
    /// Snaps the slider to a whole index when released and scrolls the current view to it; only
    /// this handler, not dragging, moves the view.
    /// </summary>
    private void slider1_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      double          val     = this.slider1.Value;
      this.slider1.Value      = Math.Floor(val);

      if (_view == View.Small)
      {
        // Small
        _posSml               = (int)this.slider1.Value;
        svwSmall.ScrollToHorizontalOffset(SPC_H_SML * _posSml);
        SetSmallImage();
      }
      else
      {
        // Large
        _posLrg               = (int)this.slider1.Value;
        svwLarge.ScrollToHorizontalOffset(_pcLrg[_posLrg].Position - MARGIN_LEFT_L);
        SetLargeImage();
      }
    }

    /// <summary>
    /// Keeps the position text current while the slider is dragged.
    /// </summary>
    private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      ShowTblPosition();
    }

    /// <summary>
    /// Shows a 1-based position and count; the small count is the clamped slider maximum plus one,
    /// and the large view also shows the name of the leftmost picture.
    /// </summary>
    private void ShowTblPosition()
    {
      if (_view == View.Small)
      {
        int i                 = _sliderSmallMaxValue < 0 ? 0 : _sliderSmallMaxValue;
        tblPosition.Text      = (Math.Floor(slider1.Value) + 1) + " / " + (i + 1);
      }
      else
      {
        int i                 = (int)Math.Floor(slider1.Value);
        tblPosition.Text      = (i + 1)+" / " + (_sliderLargeMaxValue + 1);
        if (_pcLrg != null)
        { tblFName.Text       = _pcLrg[i].FName; }
      }
    }
    #endregion
  }
}
