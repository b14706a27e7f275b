/*
 * Button that requests an SMS verification code and then stays disabled through a countdown. A
 * click checks PhoneNumber, then either initializes the engine given to Configure (when IsOffline
 * is false) or asks the API client to send a code. On success, a one-second timer counts down on
 * the label, then restores and re-enables the button.
 */
using System;
using System.Configuration;
using System.Timers;
using CPF.Controls;
using Dialogs3;
using ESPlus.Rapid;
using Invocation;
using TalkBase;
using Utilities;

namespace SmsVerification
{
    [CPF.Design.DesignerLoadStyle("res://EvteMex.Flat.Linux.Controls/Stylesheet1.css")]
    internal class SmsCodeButton: Button
    {
        private IRapidPassiveEngine rapidPassiveEngine;
        private SmsCodeType smsCodeType;
        
        /// <summary>
        /// Seconds left in the countdown. The first tick shows 90, and it is reset to 90 when the
        /// countdown finishes.
        /// </summary>
        private int count = 90;

        public event  Action ClickStarted;

        public string  PhoneNumber { get; set; }


        public string Password { get; set; }


        /// <summary>
        /// Defaults to true, so clicks call the SMS API unless a caller sets this to false to use
        /// the engine.
        /// </summary>
        public bool IsOffline { get; set; } = true;

        private Timer timer=new Timer();

        public SmsCodeButton()
        {
            timer.Interval = 1000;
            timer.Elapsed += Timer_Elapsed;

            Content = "获取验证码";
            Click += GetSmsCodeButton_Click;
            }

        /// <summary>
        /// Must run before any click with IsOffline false, because that path calls
        /// rapidPassiveEngine.
        /// </summary>
        public  void Configure(IRapidPassiveEngine rapidPassiveEngine, SmsCodeType smsCodeType)
        {
            this.rapidPassiveEngine = rapidPassiveEngine;
            this.smsCodeType = smsCodeType;
        }

        private void GetSmsCodeButton_Click(object sender, CPF.RoutedEventArgs e)
        {
            // Disabling first blocks repeat sends. Each failure path below re-enables the button,
            // and ClickStarted fires even when validation then fails.
            this.IsEnabled = false;  
            ClickStarted?.Invoke();
            
            if (string.IsNullOrEmpty(PhoneNumber))
            {
                Notifier.ShowMessage("手机号不能为空");
                this.IsEnabled = true;
                return;
            }

            if(!UiResources.IsPhoneNumber(PhoneNumber))
            {
                Notifier.ShowMessage("手机号格式不正确");
                this.IsEnabled = true;
                return;

            }
            bool ret = false;
            if (!IsOffline)
            {
                // int.Parse throws if the length setting is missing or not numeric.
                var loginResponse = rapidPassiveEngine.Initialize(PhoneNumber, Password,ConfigurationManager.AppSettings["customInfoControlNoTalkPack"], int.Parse(ConfigurationManager.AppSettings["customInfoControlNoTalkPackLen"]), null);
                ret = loginResponse.FailureCause=="成功";
            }
            else
            {
                ret = AccountServices.ApiClient.GetInstance().SendSmsCode(PhoneNumber, smsCodeType);
            }
            if (ret)
            {
                // The button stays disabled here, and Timer_Elapsed re-enables it at zero.
                this.timer.Start();
                
            }
            else
            {
                this.IsEnabled = true;
                Notifier.ShowMessage("获取验证码失败");
            }
            
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the label updates are
            // wrapped in DelegateRunner.RunAction.
            DelegateRunner.RunAction(() =>
            {
                // Starting from 90, the ticks show 90 down to 1, and the 91st tick stops and
                // resets.
                if (count <= 0)
                {
                    this.timer.Stop();
                    count = 90;
                    this.Content = "获取验证码";
                    this.IsEnabled = true;
                    
                }
                else
                {
                    this.Content = string.Format("发送验证码({0})", count);
                    count--;
                }
            });
            
        }

    }
}
