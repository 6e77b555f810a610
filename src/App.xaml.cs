/*
 * Application class for the phone app. The constructor first hooks the global unhandled-exception
 * handler, then runs XAML initialization, then runs phone initialization. Phone initialization
 * loads the category, address, city and user-setting data, creates the root frame and subscribes
 * to its events. The frame becomes the visible root only when its first navigation completes, and
 * that handler unsubscribes itself. While a debugger is attached, navigation failures and
 * unhandled exceptions break into it. Without a debugger, unhandled exceptions are marked handled
 * so the app keeps running.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Lantavik.Controllers;
using Lantavik.Util;
using System.IO.IsolatedStorage;
using Lantavik.Models;

namespace Lantavik
{
    public partial class App : Application
    {
        /// <summary>
        /// 提供对电话应用程序的根框架的轻松访问。
        /// </summary>
        /// <returns>电话应用程序的根框架。</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        // 构造函数
        public App()
        {
            // 全局处理未捕获的异常。
            UnhandledException += Application_UnhandledException;

            // 标准 XAML 初始化
            InitializeComponent();

            // 特定于电话的初始化
            InitializePhoneApplication();

            // 调试时显示图形分析信息。
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // 显示当前帧速率计数器。
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // 禁用应用程序空闲检测by 用户空闲而未和设备交互的情况下暂停应用程序UI。
                // 注意:仅适用于调试模式。禁用在调试模式下的
                // 应用程序的用户空闲检测下，在部署模式下用户
                // 空闲检测系统保持启用状态。
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        // 在启动应用程序时执行的代码(例如，来自“开始”)

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // 在应用程序变为非活动状态时执行的代码(例如，用户转到

        // 另一个应用程序)
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // 在应用程序关闭时执行的代码(例如，单击“后退”)。

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // 在发生导航失败时执行的代码
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Navigation failures reach the debugger only; when no debugger is attached this
            // handler does nothing and the failure passes silently.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // 发生导航失败时导致中断; 转到调试程序
                System.Diagnostics.Debugger.Break();
            }
        }

        // 在发生未经处理的异常时执行的代码

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Setting Handled keeps the process alive after any uncaught exception in release
            // runs, so errors are swallowed rather than ending the app.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // 发生未经处理的异常;转到调试程序
                System.Diagnostics.Debugger.Break();
            }
            else
            {
				// 异常已经被处理
				e.Handled = true;
			}
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The flag makes repeated calls a no-op, so the loads below and the event
            // subscriptions happen only once per process.
            if (phoneApplicationInitialized)
                return;
			
			// Load configs
			Categories.Load();
			// These loads run synchronously before the frame exists, so they finish before the
			// first navigation creates any page.
			Addresses.Load();
			Cities.Load();
			UserSettingUtil.Load();

			// 创建框架，但先不将它设置为 RootVisual; 这允许启动屏幕保持活动状态。
			RootFrame = new PhoneApplicationFrame();
			// RootVisual is left unset until this handler runs after the first navigation;
			// CompleteInitializePhoneApplication assigns it and then detaches itself.
			RootFrame.Navigated += CompleteInitializePhoneApplication;

			// 处理导航故障
			RootFrame.NavigationFailed += RootFrame_NavigationFailed;

			// 确保我们不再次初始化
			phoneApplicationInitialized = true;
		}

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 设置 Visual
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Handled, 删除事件
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
