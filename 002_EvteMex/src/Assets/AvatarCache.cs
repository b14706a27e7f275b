/*
 * Loads the client's images, logger, settings and message sound path into static fields that the
 * rest of the client reads. Initialize must run first. It opens a file logger and reads two app
 * settings. It then loads embedded bitmaps, the avatars under DefHead (both by number and as a
 * sorted list), every png under Resources keyed by file name, and one overlay bitmap per user
 * status. From these it builds the status image table. Except for the lazily built
 * GetHeadImageById dictionary, the getters only return what Initialize stored, and head images are
 * picked by a user's index or decoded from stored bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ESBasic.Loggers;
using NetCoreAudio;
using EvteMex;
using EvteMex.Flat.Linux;
using CPF.Drawing;
using CPF.Platform;
using System.Configuration;
using ESBasic.ObjectManagement.Managers;
using ESBasic.Helpers;
using System.Diagnostics;
using AppResources;
using Dialogs3;
using e2KfFTeZx89GM2qPQ4b;

namespace Assets
{
    class AvatarCache
    {
        public static readonly bool IsWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        private static string _companyUrl = "";

        /// <summary>
        /// Filled only by SetStatusOverlay using Add, which throws on a key already present, so
        /// Initialize is meant to run once per process.
        /// </summary>
        private static Dictionary<TalkBase.UserStatus, Image> _statusImages = new Dictionary<TalkBase.UserStatus, Image>();
        private static Dictionary<TalkBase.UserStatus, Bitmap> _statusOverlays = new Dictionary<TalkBase.UserStatus, Bitmap>();
        private static IAgileLogger _logger = null;
        /// <summary>
        /// The default here is replaced in Initialize by the SoftwarePathName app setting, and
        /// becomes null if that key is absent from the configuration.
        /// </summary>
        private static string softwareName = "org.esfamily.socksclient";

        private static string _messageAudioPath = "";

        public static void Initialize()
        {
            try
            {
                // The log file lives in the settings directory.
                string outputPath = Path.Combine(SystemSettings.SystemSettingsDir, "System.Log");
                // The logger is created before any image is loaded so that the catch block below
                // can record failures from every later step.
                _logger = new FileAgileLogger(outputPath);
                softwareName = ConfigurationManager.AppSettings["SoftwarePathName"];
                _companyUrl = ConfigurationManager.AppSettings["CompanyUrl"];

                // This folder holds the tray images, the offline overlay and the message sound
                // file used further down.
                string dir = AppDomain.CurrentDomain.BaseDirectory + @"img/";
                _QRCodeAppImage = ResourceDialogs.LoadResourceBitmap("TrayIcon.gray.png"); 
                _QRCodeCompanyImage = ResourceDialogs.LoadResourceBitmap("EvteMex.Flat.Linux.Resources.QRCodeCompany.png");
                _QRCodeClientImage = ResourceDialogs.LoadResourceBitmap("EvteMex.Flat.Linux.Resources.QRCodeDownload.png");
                _QRCodeMobileImage = ResourceDialogs.LoadResourceBitmap("EvteMex.Flat.Linux.Resources.QRCodeMobile.png"); 

                DirectoryInfo dInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + @"DefHead");
                // The array is sized by how many png files exist, but slots are then filled by the
                // numeric names 0.png, 1.png and so on rather than by the names found. For
                // example, a folder with 0.png, 1.png and 5.png gives length 3: slots 0 and 1 load
                // their files, and slot 2 has no 2.png, so it reuses the first loaded image.
                FileInfo[] fInfo = dInfo.GetFiles("*.png");
                _customHeadImages1 = new Image[fInfo.Length];
                Image tmpHeadImg = null;
                for (int i = 0; i < fInfo.Length; i++)
                {
                    string path = AppDomain.CurrentDomain.BaseDirectory + $"DefHead/{i}.png";
                    if (System.IO.File.Exists(path))
                    {
                        _customHeadImages1[i] = Image.FromFile(path);
                        // Only the first image that loads successfully is remembered, and it fills
                        // every later numbered gap. A gap before any successful load stays null.
                        if(tmpHeadImg == null)
                        {
                            tmpHeadImg = _customHeadImages1[i];
                        }
                    }
                    else
                    {
                        _customHeadImages1[i] = tmpHeadImg;
                    }                    
                }


                {
                    string dir2 = AppDomain.CurrentDomain.BaseDirectory + @"Resources/";
                    DirectoryInfo dInfo2 = new DirectoryInfo(dir2);
                    FileInfo[] fInfo2 = dInfo2.GetFiles("*.png");
                    // Keys are bare file names including the extension, and each value is a Bitmap
                    // copy of the loaded image.
                    _allIamgeOMngr = new ObjectManager<string, Bitmap>();
                    foreach (FileInfo fi in fInfo2)//逐个添加
                    {
                        string path = fi.ToString();
                        if (File.Exists(path))
                        {
                            Image image = Image.FromFile(path);
                            Bitmap bmp = new Bitmap(image);
                            _allIamgeOMngr.Add(fi.Name, bmp);
                        }
                    }
                }


                // Each kept entry is appended to the DefHead/ path at load time, so the list is
                // combined with that folder rather than used as given.
                var files = FileHelper.GetOffspringFiles(AppDomain.CurrentDomain.BaseDirectory + @"DefHead/");
                List<string> fileNames = new List<string>();
                foreach (var file in files)
                {
                    // Names are lowercased only for the extension test; the original name is
                    // kept for the later load.
                    string fname = file.ToLower();
                    // The lowered copy makes the extension test case-insensitive, so both "A.PNG"
                    // and "a.png" pass.
                    if (fname.EndsWith(".png") || fname.EndsWith(".jpg") || fname.EndsWith(".jpeg") || fname.EndsWith(".bmp") || fname.EndsWith(".gif"))
                    {
                        fileNames.Add(file);
                    }
                }
                // SortF orders shorter names first, which puts "2.png" before "10.png". Plain
                // string order would put "10.png" first.
                fileNames.Sort(SortF);
                var imgList = new List<Image>();
                for (int i = 0; i < fileNames.Count; i++)
                {
                    imgList.Add(Image.FromFile(AppDomain.CurrentDomain.BaseDirectory + @"DefHead/" + fileNames[i]));
                }

                // Covers all six statuses that SetStatusOverlay looks up by key, plus Online and
                // Hide, so none of its lookups miss.
                Dictionary<TalkBase.UserStatus, Bitmap> tmp = new Dictionary<TalkBase.UserStatus, Bitmap>();
                tmp.Add(TalkBase.UserStatus.Online, ResourceDialogs.LoadResourceBitmap("TrayIcon.online.png"));
                tmp.Add(TalkBase.UserStatus.Leave, ResourceDialogs.LoadResourceBitmap("TrayIcon.leave.png"));
                tmp.Add(TalkBase.UserStatus.QMe, ResourceDialogs.LoadResourceBitmap("TrayIcon.qme.png"));
                tmp.Add(TalkBase.UserStatus.NotDisturb, ResourceDialogs.LoadResourceBitmap("TrayIcon.notdisturb.png"));
                tmp.Add(TalkBase.UserStatus.Interview, ResourceDialogs.LoadResourceBitmap("TrayIcon.interview.png"));
                tmp.Add(TalkBase.UserStatus.Hide, ResourceDialogs.LoadResourceBitmap("TrayIcon.hidden.png"));
                tmp.Add(TalkBase.UserStatus.Busy, ResourceDialogs.LoadResourceBitmap("TrayIcon.busy.png"));
                tmp.Add(TalkBase.UserStatus.OffLine, ResourceDialogs.LoadResourceBitmap("TrayIcon.offline.png"));


                _messageAudioPath = dir + @"dhls-eclient.1.linux";
                _onlineImage = Image.FromFile(dir + @"TrayIcon.gray.png");
                // The QMe default and the online image are the same Image instance, so
                // GetDefaultStatusImage returns the tray image.
                _qMeImage = _onlineImage;
                _leaveHalfImage = Image.FromFile(dir + @"LeaveHalfIcon.png");
                // This must follow the loads of _onlineImage and _leaveHalfImage, because
                // SetStatusOverlay reads both, directly and through GetDefaultStatusImage and
                // GetHiddenStatusImage.
                ApplyStatusOverlays(tmp);

                _offlineOverlayImage = Image.FromFile(dir + @"OfflineOverlay.png");
                _customHeadImages = imgList;
                // GetMissingHeadImage returns _offlineOverlayImage, so this line must stay after
                // that field is loaded. Both fields then refer to the same image.
                _fallbackHeadImage = GetMissingHeadImage();
            }
            catch (Exception ee)          
            {
                // The error is logged at high level and then shown to the user. Fields assigned
                // before the failing step keep their values, and later ones stay unset.
                _logger.Log(ee, "初始化系统参数", ErrorLevel.High);
                Notifier.ShowMessage("Error:" + ee.Message);
            }
        }


        /// <summary>
        /// Compares by length first and only then by string order. For example, "9.png" against
        /// "10.png" gives 5 - 6 = -1, so 9 sorts first, while "12.png" against "10.png" falls
        /// through to CompareTo.
        /// </summary>
        private static int SortF(string x, string y)
        {
            if (x.Length != y.Length)
            {
                return x.Length - y.Length;
            }
            return x.CompareTo(y);
        }

        /// <summary>
        /// Delegates unchanged to SetStatusOverlay.
        /// </summary>
        private static void ApplyStatusOverlays(Dictionary<TalkBase.UserStatus, Bitmap> statusOverlays)
        {
            SetStatusOverlay(statusOverlays);
        }

        /// <summary>
        /// A null status gives index 2, so the name is "order-type2.bmp". Otherwise the name uses
        /// the enum's numeric value plus one, so value 0 gives "order-type1.bmp".
        /// </summary>
        public static string GetStatusFileName(TalkBase.UserStatus? status)
        {
            int index = 2;
            if (status.HasValue)
            {
                index = (int)status.Value + 1;
            }
            return "order-type" + index.ToString() + ".bmp";
        }

        public static string CompanyUrl
        { get { return _companyUrl; } }

        public static string EasyUrl
        { get { return "https://easy.example/"; } }

        #region Images _allIamgeOMngr
        private static   ObjectManager<string, Bitmap> _allIamgeOMngr;
        #endregion 

        #region Images _qMeImage 、_onlineImage 、_leaveHalfImage 、_offlineOverlayImage、_fallbackHeadImage
        private static Image _qMeImage;
        private static Image _onlineImage;
        private static Image _leaveHalfImage;
        private static Image _offlineOverlayImage;//灰色覆盖图层
        private static Image _fallbackHeadImage;
        
#endregion 

        #region List<Image> _customHeadImages 
        private static List<Image> _customHeadImages;
        #endregion 

        public static Image GetDefaultStatusImage()
        {
            return _qMeImage;
        }

        public static Image GetHiddenStatusImage()
        {
            return _leaveHalfImage;
        }

        public static Image GetMissingHeadImage()
        { return _offlineOverlayImage; }

        public static List<Image> GetHeadImageList()
        {
            return _customHeadImages;
        }
 
        #region Dictionary<uint,Image> _customHeadImageOMnager
        /// <summary>
        /// Built once on the first call, with keys 0 to Count-1 mapped to the same Image objects in
        /// the sorted _customHeadImages order, not the numbered array. It needs Initialize to have
        /// set that list, and later changes to the list are not picked up.
        /// </summary>
        public static Dictionary<uint, Image> GetHeadImageById()
        {
            if (_customHeadImageOMnager == null)
            {
                _customHeadImageOMnager = new Dictionary<uint, Image>();
                for (uint i = 0; i < _customHeadImages.Count; i++)
                {
                    _customHeadImageOMnager.Add(i, _customHeadImages[(int)i]);
                }
            }
            return _customHeadImageOMnager;
        }
        private static Dictionary<uint, Image> _customHeadImageOMnager;
        #endregion 

        #region Dictionary<TalkBase.UserStatus, Bitmap> _statusOverlays
       
        public static ObjectManager<string, Bitmap> GetEmojiBitmaps()
        { return _allIamgeOMngr; }

        public static Image GetStatusIconSheet()
        { return _onlineImage; }

        /// <summary>
        /// Null until SetActiveScreen is called; nothing in Initialize sets it.
        /// </summary>
        private static Screen _activeScreen;
        public static Screen GetActiveScreen()
        {
            return _activeScreen;
        }

        public static void SetActiveScreen(Screen s)
        {
            _activeScreen = s;
        }

        /// <summary>
        /// 默认不实现
        /// </summary>
        /// <returns></returns>
        public static Bitmap GetEmptyBitmap()
        {
            return null; 
        }


        /// <summary>
        /// Replaces the overlay table with the given dictionary and adds one entry per status to
        /// _statusImages. Online and Hide get the plain images. Every other status gets the result
        /// of ConvertToGrayUseMask on the online image and that status's overlay.
        /// </summary>
        private static void SetStatusOverlay(Dictionary<TalkBase.UserStatus, Bitmap> statusOverlays)
        {
            _statusOverlays = statusOverlays;

            //default (no overlay)
            _statusImages.Add(TalkBase.UserStatus.Online, GetDefaultStatusImage());

            //qMe
            _statusImages.Add(TalkBase.UserStatus.QMe, (Image)ConvertToGrayUseMask(_onlineImage, _statusOverlays[TalkBase.UserStatus.QMe]));

            //leave
            _statusImages.Add(TalkBase.UserStatus.Leave, (Image)ConvertToGrayUseMask(_onlineImage, _statusOverlays[TalkBase.UserStatus.Leave]));

            //busy
            _statusImages.Add(TalkBase.UserStatus.Busy, (Image)ConvertToGrayUseMask(_onlineImage, _statusOverlays[TalkBase.UserStatus.Busy]));

            //notDisturb
            _statusImages.Add(TalkBase.UserStatus.NotDisturb, (Image)ConvertToGrayUseMask(_onlineImage, _statusOverlays[TalkBase.UserStatus.NotDisturb]));

            //專訪
            _statusImages.Add(TalkBase.UserStatus.Interview, (Image)ConvertToGrayUseMask(_onlineImage, _statusOverlays[TalkBase.UserStatus.Interview]));
           
            //hidden
            _statusImages.Add(TalkBase.UserStatus.Hide, GetHiddenStatusImage());

            //offline
            _statusImages.Add(TalkBase.UserStatus.OffLine, (Image)ConvertToGrayUseMask(_onlineImage, _statusOverlays[TalkBase.UserStatus.OffLine]));
        }

        private static Bitmap ConvertToGrayUseMask(Image sourceBitmap,Image mask)
        {
            return null;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a status without an overlay,
        /// which includes every status before Initialize has run.
        /// </summary>
        public static Bitmap GetStatusBitmap(TalkBase.UserStatus status)
        { return _statusOverlays[status]; }


        public static Image GetStatusImage(TalkBase.UserStatus status)
        {
            // Like GetStatusBitmap, this throws KeyNotFoundException for a status that
            // SetStatusOverlay did not add.
            return _statusImages[status];
        }

        public static Dictionary<TalkBase.UserStatus, Bitmap> GetStatusBitmaps()
        {
            return _statusOverlays;
        }

        /// <summary>
        /// Maps Online to 3, Leave and QMe to 2, NotDisturb to 1, and every other status, such as
        /// Busy, Interview, Hide and OffLine, to 0. This numbering differs from GetStatusFileName's
        /// value-plus-one scheme.
        /// </summary>
        public static string GetStatusText(TalkBase.UserStatus status)
        {
            if (status == TalkBase.UserStatus.Online)
            {
                return "order-type3.bmp";
            }
            if (status == TalkBase.UserStatus.Leave)
            {
                return "order-type2.bmp";
            }
            if (status == TalkBase.UserStatus.QMe)
            {
                return "order-type2.bmp";
            }
            if (status == TalkBase.UserStatus.NotDisturb)
            {
                return "order-type1.bmp";
            }
            return "order-type0.bmp";
        }

        #endregion 

        #region Logger
        public static IAgileLogger GetLogger()
        { return _logger; }
        /// <summary>
        /// Frame 1 is the method that called LogCaller, and true asks for file information. Without
        /// debug symbols GetFileName returns null, so the text is just ":" and the method name.
        /// </summary>
        public static void LogCaller(Exception ee)
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);
            System.Diagnostics.StackFrame sf = st.GetFrame(1);
            _logger.LogSimple(ee, sf.GetFileName() + ":" + sf.GetMethod().Name, ErrorLevel.Standard);
        }
        #endregion 

        #region softwareName
        public static string SoftwareName
        { get {return  softwareName; } }
        #endregion 

        #region 静态Image
        private static Bitmap _QRCodeAppImage;
        private static Bitmap _QRCodeCompanyImage;
        private static Bitmap _QRCodeClientImage;
        private static Bitmap _QRCodeMobileImage;
        /// <summary>
        /// Each getter returns the bitmap loaded into the field beside it in Initialize, and
        /// returns null before Initialize has run.
        /// </summary>
        public static Bitmap GetAppIcon() { return _QRCodeAppImage; }
        public static Bitmap GetMessageIcon() { return _QRCodeCompanyImage; }
        public static Bitmap GetAlertIcon() { return _QRCodeClientImage; }
        public static Bitmap GetLogoIcon() { return _QRCodeMobileImage; }
        #endregion

        public static Image GetFallbackHeadImage()
        {
            return _fallbackHeadImage;
        }

        /// <summary>
        /// Returns the array indexed by file number with gaps filled, unlike GetHeadImageList,
        /// which returns every image type in sorted name order.
        /// </summary>
        public static Image[] GetHeadImageArray()
        {
            return _customHeadImages1;
        }

        #region 播放声音-器
        
        /// <summary>
        /// Does nothing when the message-sound setting is off. Otherwise the sound plays on a
        /// separate task so the caller returns at once, and errors are logged inside PlayAudio.
        /// </summary>
        public static void PlayMessageAudio()
        {
            if (!SystemSettings.Singleton.PlayAudio4Message)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                PlayAudio(_messageAudioPath, 1);                        
            });
        }

        /// <summary>
        /// Plays at most twice: any times value above 1 adds exactly one replay after a two-second
        /// sleep. Exceptions are logged with the caller's location instead of being thrown.
        /// </summary>
        private static void PlayAudio(string fn, int times)
        {
            try
            {
                Player cRateCorrection = new Player();
                cRateCorrection.Play(fn);
                if (times > 1)
                {
                    System.Threading.Thread.Sleep(2000);
                    cRateCorrection.Play(fn);
                }
            }
            catch (Exception ee)
            {
                LogCaller(ee);                
            }
        }
        #endregion

        #region image

        /// <summary>
        /// Uses ResolveHeadImage with fixBgColor set to false.
        /// </summary>
        public static Image GetHeadImage(CydebexUser user)
        {
            return ResolveHeadImage(user, false);
        }
        /// <summary>
        /// A non-negative index within range returns that slot, which can be null for an unfilled
        /// gap. An index past the end returns slot 0, so index 7 with three images gives slot 0. A
        /// negative index decodes HeadImageData instead. With an empty array, any non-negative
        /// index throws.
        /// </summary>
        public static Image GetUserHeadImage(CydebexUser user)
        {
            if (user.HeadImageIndex >= 0)
            {
                if (user.HeadImageIndex < _customHeadImages1.Length)
                {
                    return _customHeadImages1[user.HeadImageIndex];
                }
                else
                {
                    return _customHeadImages1[0];
                }
            }
            return e2KfFTeZx89GM2qPQ4b.ImageHelper.BytesToImage(user.HeadImageData);
        }
        private static Image[] _customHeadImages1;
        /// <summary>
        /// Picks the image by the same rules as GetUserHeadImage. It reads the array field once
        /// into a local before indexing.
        /// </summary>
        public static Image ResolveHeadImage(CydebexUser user, bool fixBgColor)
        {
            if(user.HeadImageIndex >= 0)
            {
                var imgs1 = _customHeadImages1;
                if (user.HeadImageIndex < imgs1.Length)
                {
                    return imgs1[user.HeadImageIndex];
                }
                else
                {
                    return imgs1[0];
                }
            }
            else
            {
                return e2KfFTeZx89GM2qPQ4b.ImageHelper.BytesToImage(user.HeadImageData);
            }                   
        }

        #endregion
    }
}
