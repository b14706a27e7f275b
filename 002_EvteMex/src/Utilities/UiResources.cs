/*
 * Shared UI helpers. Brushes, fonts, measured text sizes and a placeholder image are created once,
 * when the class is first used. Static methods format sizes, times and statuses, check strings
 * against patterns, convert rectangles and colors between System.Drawing and CPF, and open paths
 * with each platform's shell tool. Static initializers run in textual order, so ResourceRoot needs
 * PathSeparator declared above it, and the text sizes need BodyFont. Some methods read application
 * state through Client2.AppServices or Login.LoginWindow.mainWin. ShowMessage, which OpenPath also
 * uses, hands its work to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CPF.Drawing;
using CPF.Controls;
using ESFramework.Boost;
using ESBasic;
using System.IO;
using CPF;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Diagnostics;
using CPF.Styling;
using EvteMex;
using MessageDialogs;
using TextUtilities;

namespace Utilities
{
    static class UiResources
    {
        /// <summary>
        /// This must stay above ResourceRoot, which concatenates it during static initialization;
        /// AppConfiguration's static constructor also reads it.
        /// </summary>
        public static string PathSeparator = ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar().ToString();
        public static string ResourceRoot = AppDomain.CurrentDomain.BaseDirectory + "Resources" + PathSeparator;

        //字体颜色
        public static SolidColorBrush GrayBrush = new SolidColorBrush(CPF.Drawing.Color.Gray);//灰色
        public static SolidColorBrush BlackBrush = new SolidColorBrush(CPF.Drawing.Color.Black);//黑色
        public static SolidColorBrush WhiteBrush = new SolidColorBrush(CPF.Drawing.Color.White);//白色
        public static SolidColorBrush SkyBlueBrush = new SolidColorBrush(CPF.Drawing.Color.SkyBlue);//鲜艳蓝色
        public static SolidColorBrush LightGrayBrush = new SolidColorBrush(CPF.Drawing.Color.FromRgb(211, 211, 211));
        public static SolidColorBrush BlueBrush = new SolidColorBrush(CPF.Drawing.Color.FromRgb(58, 144, 230));//蓝色

        //字体
        public static Font TitleFont = new Font("Serif", 13, FontStyles.Regular);
        public static Font BodyFont = new Font("Serif", 12, FontStyles.Regular);

        public static SolidColorBrush LightBackgroundBrush = new SolidColorBrush(CPF.Drawing.Color.FromRgb(237, 237, 237));
        public static SolidColorBrush GreenBrush = new SolidColorBrush(CPF.Drawing.Color.FromRgb(78, 197, 32));

        public static SolidColorBrush SelectionBrush = new SolidColorBrush(CPF.Drawing.Color.FromRgb(58, 144, 230));

        /// <summary>
        /// These are measured once, during type initialization, with BodyFont, so BodyFont must be
        /// declared above them to be assigned by then.
        /// </summary>
        public static Size ShortTextSize = TextMeasurer.MeasureText("单个群", BodyFont, 0);
        public static Size LongTextSize = TextMeasurer.MeasureText("多人群", BodyFont, 0);
        public static Size WideTextSize = TextMeasurer.MeasureText("外部群", BodyFont, 0);
        public static Size ZeroSize = new Size();
        public static Point OriginPoint = new Point();

        /// <summary>
        /// Blocks on the asynchronous load via Result during static initialization;
        /// LoadImageOrDefault returns this same instance for every missing file.
        /// </summary>
        public static CPF.Drawing.Image PlaceholderImage = CPF.Styling.ResourceManager.GetImage("default.png").Result;

        /// <summary>
        /// 大小字符串转换
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string FormatByteSize(long size)
        {
            // Each test divides the long size with integer division, so it holds once size reaches
            // the unit; the value is then divided as float and rounded to two places. Example:
            // 1536 gives 1536 / 1048576 = 0 but 1536 / 1024 = 1, so the result is 1.5KB. ToString
            // follows the current culture's decimal separator.
            if (size / (1024 * 1024 * 1024) >= 1)
            {
                return Math.Round(((float)size / (1024 * 1024 * 1024)), 2).ToString() + "GB";
            }
            else if (size / (1024 * 1024) >= 1)
            {
                return Math.Round(((float)size / (1024 * 1024)), 2).ToString() + "MB";
            }
            else if (size / 1024 >= 1)
            {
                return Math.Round(((float)size / 1024), 2).ToString() + "KB";
            }

            // Below 1024, including zero and negative sizes, the raw number is printed, e.g.
            // 512Byte.
            return size + "Byte";
        }

        /// <summary>
        /// 有逗号的字符串转成数组
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string[] SplitLines(string str)
        {
            // Splits on semicolons, not commas, and keeps empty entries: "a;;b" gives three items,
            // "" gives one empty item, and a null str throws.
            string[] ids = str.Split(";");
            return ids;
        }


        /// <summary>
        /// 获取设备信息
        /// </summary>
        public static string GetOnlineDeviceTypes()
        {
            var clienttype = Client2.AppServices.GetRapidPassiveEngine().BasicOutter.GetMyOnlineDevice();

            var clientString = "客户端:";
            // Each device type adds its name and a comma, and the last comma is removed
            // afterwards. Windows plus Android gives 客户端:Windows,Android.
            foreach (var item in clienttype)
            {
                switch (item)
                {
                    case ESFramework.ClientType.Web:
                        clientString += "Web";
                        break;
                    case ESFramework.ClientType.Windows:
                        clientString += "Windows";
                        break;
                    case ESFramework.ClientType.IPhone:
                        clientString += "IPhone";
                        break;
                    case ESFramework.ClientType.Android:
                        clientString += "Android";
                        break;
                    case ESFramework.ClientType.Linux:
                        clientString += "Linux";
                        break;
                    default:
                        clientString += "未知";
                        break;
                }
                clientString += ",";
            }
            // With no online devices the loop adds nothing, so this removes the prefix's colon
            // instead, leaving 客户端.
            clientString = clientString.Remove(clientString.Length - 1, 1);
            return clientString;
        }

        /// <summary>
        /// 判断重复添加部门
        /// </summary>
        /// <param name="parentId">parent ID</param>
        /// <param name="name">名字</param>
        /// <returns></returns>
        public static bool HasChildOrganization(string parentId, string name)
        {
            List<CydebexOrganization> cydebexOrganizations = Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().GetItems();

            // Linear scan. Names are compared exactly and case-sensitively, and only among entries
            // whose ParentID equals parentId, so the same name under another parent does not
            // count.
            foreach (CydebexOrganization orgInfo in cydebexOrganizations)
            {
                if (orgInfo.ParentID == parentId)
                {
                    if (name == orgInfo.Name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static Rect ToCpfRect(System.Drawing.Rectangle rectangle)
        {
            float x = rectangle.X;
            float y = rectangle.Y;
            float w = rectangle.Width;
            float h = rectangle.Height;
            return new Rect(x, y, w, h);
        }
        public static System.Drawing.Color ToSystemColor(CPF.Drawing.Color color)
        {
            // Only R, G and B are carried over, here and in ToSolidBrush; the three-argument
            // FromArgb makes this result fully opaque whatever color.A was.
            return System.Drawing.Color.FromArgb(color.R, color.G, color.B);
        }
        public static SolidColorBrush ToSolidBrush(System.Drawing.Color color)
        {
            return new SolidColorBrush(CPF.Drawing.Color.FromRgb(color.R, color.G, color.B));
        }
        public static SolidColorBrush CreateTransparentBrush(double alpha, System.Drawing.Color color)
        {
            // alpha is cast straight to byte, so it is expected in the range 0–255 and any
            // fraction is dropped, e.g. 127.9 gives 127.
            return new SolidColorBrush(CPF.Drawing.Color.FromArgb((byte)alpha, color.R, color.G, color.B));
        }




        /// <summary>
        /// 获取一个矩形
        /// 2016-5-19
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        /// <returns></returns>
        public static Rect CreateNormalizedRect(int left, int top, int right, int bottom)
        {
            // FromLTRB stores left and top as X and Y, and right − left and bottom − top as Width
            // and Height; these are negative when the corners come reversed.
            System.Drawing.Rectangle rect = System.Drawing.Rectangle.FromLTRB(left, top, right, bottom);

            var x = Math.Abs(rect.X);
            var y = Math.Abs(rect.Y);
            var width = Math.Abs(rect.Width);
            var height = Math.Abs(rect.Height);
            // A negative extent moves the origin back by its absolute size, so the corners may be
            // given in either order. Example: left 100, top 50, right 40, bottom 80 gives Width
            // −60, so x = 100 − 60 = 40, and the result is Rect(40, 50, 60, 30).
            if (rect.Width < 0 || rect.Height < 0)
            {
                if (rect.Width < 0)
                {
                    x = x - width;
                }
                if (rect.Height < 0)
                {
                    y = y - height;
                }
            }
            return new Rect(x, y, width, height);
        }


        /// <summary>
        /// 获取一个以原x，y为中心且等宽高的矩形
        /// 2016-5-20
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        /// <returns></returns>
        public static Rect CreateCenteredRect(int left, int top, int right, int bottom)
        {
            System.Drawing.Rectangle rect = System.Drawing.Rectangle.FromLTRB(left, top, right, bottom);

            var x = rect.X;
            var y = rect.Y;
            // The halves use integer division, so odd extents are truncated: a width of 101 gives
            // 50.
            var width = Math.Abs(rect.Width) / 2;
            var height = Math.Abs(rect.Height) / 2;
            // Each branch puts x and y on the midpoint of the two corners, with half of each
            // absolute extent as the size. Example: 0, 0, 100, 60 takes the else branch and gives
            // Rect(50, 30, 50, 30). Reversed width, as in 100, 0, 0, 60, gives x = 100 − 50 and y
            // = 0 + 30, which is the same rectangle.
            if (rect.Width < 0 || rect.Height < 0)
            {
                if (rect.Width < 0)
                {
                    x = x - width;
                    if (rect.Height >= 0)
                    {
                        y = y + height;
                    }
                }
                if (rect.Height < 0)
                {
                    y = y - height;
                    if (rect.Width >= 0)
                    {
                        x = x + width;
                    }
                }
            }
            else
            {
                x = x + width;
                y = y + height;
            }
            return new Rect(x, y, width, height);
        }

        /// <summary>
        /// 提示框
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="title"></param>
        public static void ShowMessage(string msg, string title = "系统提示")
        {
            // Posts the dialog to the UI thread and returns at once, so any thread may call this,
            // but the call returns before the dialog appears.
            CPF.Threading.Dispatcher.MainThread.BeginInvoke(() =>
            {
                MessageDialog msgBoxF = new MessageDialog(title, msg, DialogKind.Info);

                msgBoxF.ShowDialog(null);
            });
        }


        /// <summary>
        /// 日期格式转换
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string FormatChatTime(DateTime date)
        {
            // Both dates become current-culture short-date strings and are compared as text. Today
            // gives only the short time; any other day gives the date, a space and the time.
            var today = date.ToString("d");
            var nowDate = DateTime.Now.ToString("d");
            if (today == nowDate)
            {
                return date.ToShortTimeString();
            }
            return date.ToString("d") + " " + date.ToShortTimeString();
        }


        /// <summary>
        /// 日期格式转换
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string FormatDateLabel(DateTime date)
        {
            var today = date.ToString("d");
            var nowDate = DateTime.Now.ToString("d");

            if (today == nowDate)
            {
                string AM = "上午";
                // The HH format yields the hour 0–23, stored in month; 12 and above selects 下午
                // over 上午.
                int month = Int32.Parse(date.ToString("HH"));
                if (month >= 12)
                {
                    AM = "下午";
                }

                // tt is the culture's AM/PM designator, and the chosen marker is prefixed only
                // when missing. Example: 14:05 under a culture whose designator is PM gives PM
                // 02:05, which lacks 下午, so 下午PM 02:05 is returned.
                var time = date.ToString("tt hh:mm");
                if (time.Contains(AM) == false)
                {
                    time = AM + time;
                }
                return time;
            }

            // Other days get the date, the designator and the 12-hour time; the extra spaces in
            // the format are kept literally, and no marker is added.
            return date.ToString("yyyy-MM-dd  tt   hh:mm");
        }


        /// <summary>
        /// 会话列表置顶
        /// </summary>
        /// <param name="id"></param>
        public static void RegisterOnlineUser(string id)
        {
            // This keeps the pin and the history move below from running again for an id already
            // listed, provided GetSelectedUserIds returns the list the Add below changes.
            if (Login.LoginWindow.mainWin.GetSelectedUserIds().Contains(id) == true)
            {
                //已经置顶了
                return;
            }

            Login.LoginWindow.mainWin.GetSelectedUserIds().Add(id);

            Client2.AppServices.GetChatContext().Session().SetTopChat2(id);
            Login.LoginWindow.mainWin.GetMessageHistory().MoveRecentItem(id);
        }



        /// <summary>
        /// 用户状态判断
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetUserStatusText(TalkBase.UserStatus type)
        {
            string str;
            // Busy gives status-busy, Hide gives status-qhide, and any value not listed falls back
            // to status-online; OffLine returns null, which callers must handle.
            switch (type)
            {
                case TalkBase.UserStatus.Online:
                    str = "online";
                    break;
                case TalkBase.UserStatus.Busy:
                    str = "busy";
                    break;
                case TalkBase.UserStatus.Leave:
                    str = "leave";
                    break;
                case TalkBase.UserStatus.QMe:
                    str = "qme";
                    break;
                case TalkBase.UserStatus.Hide:
                    str = "qhide";
                    break;
                case TalkBase.UserStatus.OffLine:
                    return null;
                default:
                    str = "online";
                    break;
            }
            return "status-" + str;
        }


        /// <summary>
        /// 身份证验证
        /// </summary>
        /// <param name="vStr"></param>
        /// <returns></returns>
        public static bool IsMatchingPattern(string vStr)
        {
            if (string.IsNullOrEmpty(vStr))
            {
                return false;
            }
            // There are two anchored alternatives: 15 digits, or 18 characters whose last may be X
            // or x. Each starts with a digit 1–9 and has a two-digit field limited to 00–12 after
            // the first eight or ten digits. A new Regex is built on every call.
            Regex reg = new Regex(@"^(^[1-9]\d{7}((0\d)|(1[0-2]))(([0|1|2]\d)|3[0-1])\d{3}$)|(^[1-9]\d{5}[1-9]\d{3}((0\d)|(1[0-2]))(([0|1|2]\d)|3[0-1])((\d{4})|\d{3}[Xx])$)$");
            return reg.IsMatch(vStr);
        }

        /// <summary>
        /// A mobile phone number: 11 digits, the first a 1.
        /// </summary>
        public static bool IsPhoneNumber(string vStr)
        {
            // Null or empty fails before the regex; otherwise the string needs exactly eleven
            // digits with a leading 1, so 12345678901 passes and ten digits fail.
            return !string.IsNullOrEmpty(vStr) && Regex.IsMatch(vStr, @"^1\d{10}$");
        }


        /// <summary>
        /// 判断字符串是不是“系统消息”
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool EqualsIgnoreCase(string msg)
        {
            // Lowercases with the current culture, so SystemMsg and SYSTEMMSG match too; a null
            // msg throws.
            return msg.ToLower() == "systemmsg";
        }


        /// <summary>
        /// 转成正确的talkId
        /// </summary>
        /// <param name="talkid"></param>
        /// <returns></returns>
        public static string GetSegmentAfterHash(string talkid)
        {
            // Without a # the whole id comes back; otherwise only the text between the first and
            // second #. So g#123 gives 123, a#b#c gives b, and x# gives an empty string.
            string[] tIds = talkid.Split('#');
            if (tIds == null || tIds.Length == 0)
            {
                return "";
            }
            else if (tIds.Length == 1)
            {
                return tIds[0];
            }
            else
            {
                return tIds[1];
            }
        }


        /// <summary>
        /// 判断是否显示某个控件
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        public static Visibility ToVisibility(bool flag)
        {
            return flag ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 加载图片
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static CPF.Drawing.Image LoadImageOrDefault(string fullPath)
        {
            // A null, empty or missing path yields the shared placeholder instead of an exception;
            // an existing file is read with Image.FromFile on every call.
            if (string.IsNullOrEmpty(fullPath) || File.Exists(fullPath) == false)
            {
                return PlaceholderImage;
            }

            return Image.FromFile(fullPath);
        }


        /// <summary>
        /// 判断是否是网络地址
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsWebUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return false;
            bool flag = url.ToLower().StartsWith("http://") || url.ToLower().StartsWith("https://");
            return flag;
        }


        /// <summary>
        /// 打开文件所在文件夹
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="isDirectory"></param>
        public static void OpenPath(string filePath, bool isDirectory = false)
        {
            // The three OS checks are separate if blocks. Windows opens Explorer with the item
            // selected, while Linux and macOS hand the path itself to xdg-open or open, which
            // opens it with its default handler.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                //Windows
                filePath = filePath.Replace("/", @"\");

                // A missing path stops here only when isDirectory is false; with isDirectory true,
                // Explorer starts even for a path that does not exist.
                if (!File.Exists(filePath))
                {
                    if (!Directory.Exists(filePath) && isDirectory == false)
                    {
                        Assets.AvatarCache.GetLogger().LogWithTime("文件夹不存在");
                        ShowMessage("文件夹不存在", "提示");
                        return;
                    }
                    else
                    {
                        Assets.AvatarCache.GetLogger().LogWithTime("文件夹存在");
                    }
                }

                Assets.AvatarCache.GetLogger().LogWithTime("执行命令！");

                ProcessStartInfo info = new ProcessStartInfo(@"explorer.exe");
                info.Arguments = @"/e,/select,""" + filePath + "\"";
                Process.Start(info);
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                //Linux
                ProcessStartInfo linuxInfo = new ProcessStartInfo(@"xdg-open");
                // ArgumentList passes the path as a single argument, so spaces need no quoting;
                // Linux and macOS make no existence check.
                linuxInfo.ArgumentList.Add(filePath);
                Process.Start(linuxInfo);
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                //macOS
                ProcessStartInfo macInfo = new ProcessStartInfo(@"open");
                macInfo.ArgumentList.Add(filePath);
                Process.Start(macInfo);
            }

        }


        /// <summary>
        /// 读取安装包
        /// </summary>
        /// <returns></returns>
        public static List<string> ListAppFiles(string folder)
        {
            var Zips = new List<string>();

            // Only .rar files directly inside "CydebexClient" under the application directory are
            // listed.
            DirectoryInfo di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "CydebexClient");
            // GetFiles throws DirectoryNotFoundException when the CydebexClient folder does not
            // exist.
            FileInfo[] MyInfo = di.GetFiles("*.rar");
            foreach (FileInfo zipfile in MyInfo)
            {
                Zips.Add(zipfile.ToString());
            }
            // This is a plain string sort, unlike FileNameSort, so app10.rar comes before
            // app9.rar.
            Zips.Sort();
            return Zips;
        }
    }
}
