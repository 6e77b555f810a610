/*
 * Tracks the device position with one GeoCoordinateWatcher and stores each fix, shifted by fixed
 * offsets, in the static Latitude and Longitude. Start asks for location consent if needed, then
 * creates and starts the watcher. RequestPosition either runs its callback at once or stores it
 * until the first accepted fix or a failure status arrives. Each accepted fix sends a
 * reverse-geocoding request whose reply is cut down to a city name; if that differs from the saved
 * city, the user is offered SwitchCity.
 */
using System;
using System.Device.Location;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using Lantavik.Controllers;

namespace Lantavik.Util
{
    /// <summary>
    /// 地理位置工具，提供定位服务。
    /// 
    /// 注意，使用本类一定要确保地理位置功能已经开启。
    /// </summary>
    public class MapUtil
    {
        /// <summary>
        /// 维度
        /// </summary>
        public static double Latitude = -1.0;
        /// <summary>
        /// 经度
        /// </summary>
        public static double Longitude = -1.0;

        /// <summary>
        /// 地理坐标是否可用
        /// </summary>
        public static bool ready = false;

        /// <summary>
        /// Parameterless callback signature shared by RequestPosition and the watcher handlers.
        /// </summary>
        public delegate void OnComplete();

        /// <summary>
        /// Set only by ReverseGeoCode, and takes precedence in the City property.
        /// </summary>
        private static string city = null;

        /// <summary>
        /// Only one pending callback is kept, so a later request replaces an earlier one. It is
        /// cleared when it runs, so it runs once.
        /// </summary>
        public static OnComplete callback = null;

        /// <summary>
        /// 获取定位城市
        /// </summary>
        public static string City
        {
            get
            {
                // Precedence: the located city, then the user's saved city, then 北京 when neither
                // is known.
                if (city != null)
                {
                    return city;
                }
                if (UserSettingUtil.City != null)
                {
                    return UserSettingUtil.City;
                }
                return "北京";
            }
        }

        /// <summary>
        /// Created once by Start; while it is non-null, later Start calls neither add handlers nor
        /// restart it.
        /// </summary>
        public static GeoCoordinateWatcher Watcher;

        /// <summary>
        /// 请求位置，定位完成后回调
        /// </summary>
        /// <param name="onComplete"></param>
        public static void RequestPosition(OnComplete onComplete)
        {
            // 用过滤的方式返回。
            if (!UserSettingUtil.IsAllowLocation())
            {
                // With location not allowed the callback runs at once, and Latitude and Longitude
                // may still hold -1.0.
                onComplete.Invoke();
                return;
            }

            // 位置已经定位过的话，直接执行。
            if (ready)
            {
                // ready is also set by the Disabled and NoData statuses, so this can run without
                // any real position.
                onComplete();
                return;
            }
            // Replaces any earlier pending callback, which then never runs.
            callback = onComplete;
        }

        public static void Start()
        {
            if (!UserSettingUtil.IsAllowLocation())
            {
                // Declining records location as closed and returns before any watcher is created.
                if (MessageBox.Show("豆角优惠需要使用您的位置信息，请先确定您同意我们获取您的位置。", "", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    UserSettingUtil.CloseLocation();
                    return;
                }
                else
                {
                    UserSettingUtil.OpenLocation();
                }
            }

            if (Watcher != null)
            {
                return;
            }
            Watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default);
            // 如果移动20米，自动触发PositionChanged事件。
            // 由于绑定2次PositionChanged事件，故一定要设低些，否则可能出现调用2次的情况。
            Watcher.MovementThreshold = 20;

            // 参考
            // http://msdn.microsoft.com/zh-cn/library/hh202454%28v=vs.92%29
            Watcher.PositionChanged +=
                (object sender, GeoPositionChangedEventArgs<GeoCoordinate> e) =>
                {
                    try
                    {
                        GeoCoordinate coordinate = e.Position.Location;
                        // 该值为实验力得到的经验数据。
                        // 左边值为GPS定位出的经纬度，右边乘的数字是根据经验直接得到的，基本
                        // 上大城市均适用，但二三线城市误差预计在300米～800米左右。
                        double latitude = coordinate.Latitude + 0.007527841;
                        // Both offsets are added before the comparison and the store, so the
                        // stored values are shifted, not raw fixes.
                        double longitude = coordinate.Longitude + 0.012695611;

                        // 如果过坐标已经比较靠近，则消除抖动，避免修改，尽量减少计算。
                        if (Math.Abs(latitude - Latitude) <= 0.000000001 && Math.Abs(longitude - Longitude) <= 0.000000001)
                        {
                            return;
                        }

                        Latitude = latitude;
                        Longitude = longitude;
                        // Set before the callback runs, so a RequestPosition made inside the
                        // callback runs at once instead of being stored.
                        ready = true;

                        if (callback != null)
                        {
                            callback();
                            callback = null;
                        }

                        // 发送地址反查请求

                        ReverseGeoCode();
                    }
                    catch (Exception)
                    {
                    }
                };
            // Catch the StatusChanged event.
            Watcher.StatusChanged +=
                (object sender, GeoPositionStatusChangedEventArgs e) =>
                {
                    // Ready needs nothing here because positions arrive through PositionChanged;
                    // Disabled and NoData mark ready and release a pending callback, so waiting
                    // callers continue without coordinates.
                    switch (e.Status)
                    {
                        case GeoPositionStatus.Ready:
                            break;
                        case GeoPositionStatus.Disabled:
                            MessageBox.Show("定位功能没有开启，无法确定您当前的位置。");
                            ready = true;
                            if (callback != null)
                            {
                                callback();
                                callback = null;
                            }
                            break;
                        case GeoPositionStatus.NoData:
                            MessageBox.Show("定位失败，无法确定您当前的位置。");
                            ready = true;
                            if (callback != null)
                            {
                                callback();
                                callback = null;
                            }
                            break;
                    }
                };

            Watcher.Start();
        }

        /// <summary>
        /// 切换城市：保存设置，更新标题、区域和设置页。
        /// </summary>
        public static void SwitchCity(string city)
        {
            // The city must be saved before Addresses.Load, which matches file lines against
            // UserSettingUtil.City.
            UserSettingUtil.City = city;
            // 保存缓存
            UserSettingUtil.SaveCity();
            // 更新界面
            MainPageController.Instance.UpdateTitle();

            // 更新编辑区域
            Models.Addresses.Load();

            // The settings page text is updated only while that view exists.
            if (UserSettingUtil.SettingView != null)
            {
                UserSettingUtil.SettingView.City.Text = city;
            }
        }

        /// <summary>
        /// 发送请求，获得定位城市
        /// </summary>
        private static void ReverseGeoCode()
        {
            WebClient web = new WebClient();

            web.DownloadStringCompleted += (sender, e) =>
            {
                try
                {
                    string content = e.Result;
                    if (content != null && content.Length > 0)
                    {
                        // The city is the text between the first 省 (else 国) and the first 市 (else
                        // a space); for "…省杭州市…" this gives 杭州. With no start marker, start is -1
                        // and the name begins at index 0.
                        int start = content.IndexOf("省");
                        if (start < 0)
                        {
                            start = content.IndexOf("国");
                        }
                        int end = content.IndexOf("市");
                        if (end < 0)
                        {
                            end = content.IndexOf(" ");
                        }

                        city = content.Substring(start + 1, end - (start + 1));
                        // 更新城市？
                        if (city != UserSettingUtil.City)
                        {
                            // The prompt repeats on each lookup while the located city differs
                            // from the saved one, including after the user declines.
                            if (MessageBox.Show("GPS定位您当前在" + city + "，需要切换吗？", "切换城市", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                SwitchCity(city);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            };

            // 添加get请求指定
            string url =
            "http://ditu.google.cn/maps/geo?output=csv&q=" + Latitude.ToString(CultureInfo.InvariantCulture) + "," + Longitude.ToString(CultureInfo.InvariantCulture);
            // The fallback address is used only if starting the request throws at once; later
            // failures reach the completion handler, where they are swallowed.
            try
            {
                web.DownloadStringAsync(new Uri(url, UriKind.Absolute));
            }
            catch (Exception)
            {
                url =
                "http://203.208.46.177/maps/geo?output=csv&q=" + Latitude.ToString(CultureInfo.InvariantCulture) + "," + Longitude.ToString(CultureInfo.InvariantCulture);
                web.DownloadStringAsync(new Uri(url, UriKind.Absolute));
            }
        }
    }
}
