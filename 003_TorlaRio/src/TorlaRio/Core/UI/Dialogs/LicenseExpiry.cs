/*
 * Builds a license-expiry notice whose wording is chosen in the constructor from the days left,
 * whether the license is a trial, and whether the server must be contacted. The constructor fills
 * the title, headline and days-left labels at once, but only stores the renewal line in
 * _urlDisplay. Window_Loaded later turns that stored line into the text of txtLink, so the
 * constructor must run first. A pair of <a>…</a> markers in the line becomes a clickable Hyperlink
 * to _navigationUrl. Hyperlink_Click then hands that URI to the shell.
 */
using TorlaRio.Core.I18n;
using TorlaRio.Core.UI.Themes;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Text.RegularExpressions;
using System.ComponentModel;
using TorlaRio.Core.Helpers;

namespace TorlaRio.Core.UI.Dialogs
{
    public partial class LicenseExpiry : Window
    {

        /// <summary>
        /// Default false. Being a dependency property lets WPF bindings and styles read the flag.
        /// </summary>
        public static readonly DependencyProperty NeedToConnectToServerProperty = DependencyProperty.Register("NeedToConnectToServer", typeof(bool), typeof(LicenseExpiry), new PropertyMetadata(default(bool)));
        public bool NeedToConnectToServer
        {
            get { return (bool)GetValue(NeedToConnectToServerProperty); }
            set { SetValue(NeedToConnectToServerProperty, value); }
        }

        string serialNr;
        private string _contactDisplay = string.Empty;
        private string _navigationUrl = "mailto:info@vendor.example";
        private bool _trial;
        private string _urlDisplay;

        /// <summary>
        /// daysLeft below zero means the license has already expired. needToConnectToServer changes
        /// the wording only for an expired non-trial license.
        /// </summary>
        public LicenseExpiry(int daysLeft, string serial, bool trial, bool needToConnectToServer)
        {
            InitializeComponent();
            ThemeManager.SetTheme(false, (int)Window.Height);
            ThemeManager.ApplyBgd(this);
            UIMgr.Inst.InitWindow(this, true);

            NeedToConnectToServer = needToConnectToServer;
            serialNr = serial;
            string msgLeft = string.Empty;
            chkSuppress.Content = TranslationHelper.GetTranslation("TextLiterals.DontRemindMeExpiry", "Don't remind me");
            // The "don't remind me" option is hidden once the license has expired. It is only
            // offered while days remain.
            if (daysLeft < 0)
            {
                chkSuppress.Visibility = Visibility.Hidden;
            }
            if (trial)
            {
                this.Title = TranslationHelper.GetTranslation("TextLiterals.TrialExpiryHeader", "FS Pro Subscription");
                
                if (daysLeft < 0)
                {
                    lblAboutToExpire.Text = TranslationHelper.GetTranslation("TextLiterals.TrialExpiryExpired", "Your FS Pro trial license has expired!");
                }
                else
                {
                    lblAboutToExpire.Text = TranslationHelper.GetTranslation("TextLiterals.TrialExpirySubHeader", "Your FS Pro subscription is about to expire!");
                    // Exactly one day picks the singular text, which has no {0} placeholder. Every
                    // other non-negative count, zero included, picks the plural text.
                    msgLeft = daysLeft == 1 ? TranslationHelper.GetTranslation("TextLiterals.TrialExpiryDayLeft", "You have one day left before your license expires.") : TranslationHelper.GetTranslation("TextLiterals.TrialExpiryDaysLeft", "You have {0} days left before your license expires.");
                }
                _urlDisplay = TranslationHelper.GetTranslation("TextLiterals.TrialExpiryRenewNow", "Renew your subscription now");
            }
            else
            {
                this.Title = TranslationHelper.GetTranslation("TextLiterals.LicenseExpiryHeader", "FS Pro Subscription");
                if (daysLeft < 0)
                {
                    // With the flag set, an expired non-trial license is reported as expired
                    // offline time rather than an expired subscription.
                    lblAboutToExpire.Text = !needToConnectToServer
                        ? TranslationHelper.GetTranslation("TextLiterals.LicenseExpiryExpired",
                            "Your FS Pro subscription has expired!")
                        : TranslationHelper.GetTranslation("TextLiterals.LicenseOfflineExpiryExpired",
                            "Your offline time has expired. Your license is still valid, but you need to connect to the license server at least once every 14 days!");
                }
                else
                {
                    lblAboutToExpire.Text = TranslationHelper.GetTranslation("TextLiterals.LicenseExpirySubHeader", "Your FS Pro subscription is about to expire!");
                    msgLeft = daysLeft == 1 ? TranslationHelper.GetTranslation("TextLiterals.LicenseExpiryDayLeft", "You have one day left before your license expires.") : TranslationHelper.GetTranslation("TextLiterals.LicenseExpiryDaysLeft", "You have {0} days left before your license expires.");
                }
                _urlDisplay = TranslationHelper.GetTranslation("TextLiterals.LicenseExpiryRenewNow", "Renew your subscription now");
            }
            // For daysLeft 5 this gives "You have 5 days left before your license expires.". When
            // expired, msgLeft is still empty, so the label is blank.
            lblDaysLeft.Content = string.Format(msgLeft, daysLeft);
            WindowsHelper.SetWordOwner(this);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            string messageBoxText = (sender as Hyperlink).NavigateUri.ToString();
            Process.Start(messageBoxText);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtLink.Inlines.Clear();


            // The token EMAIL becomes the address in _navigationUrl with its "mailto:" prefix
            // removed.
            _urlDisplay = _urlDisplay.Replace("EMAIL", _navigationUrl.Replace("mailto:", ""));
            if (_urlDisplay.Contains("<a>"))
            {
                // The capture group keeps matched tags in the result. "Write <a>x</a> now" splits
                // to "Write ", "<a>x</a>" and " now".
                string[] items = Regex.Split(_urlDisplay, "(?<tag><a>?.*</a>)");
                foreach (string item in items)
                {
                    if (!item.Contains("<a>"))
                    {
                        txtLink.Inlines.Add(item);
                    }
                    else
                    {
                        Hyperlink link = new Hyperlink { NavigateUri = new Uri(_navigationUrl) };
                        // The greedy pattern takes the text from the first <a> to the last </a> in
                        // the whole line, not from the current piece.
                        Match m = Regex.Match(_urlDisplay, "<a>(?<txt>.*)</a>");
                        string tag = m.Groups["txt"].Value;
                        link.Inlines.Add(tag);
                        link.Click += Hyperlink_Click;
                        txtLink.Inlines.Add(link);
                    }
                }
            }
            else
            {
                // With no link markers, the line is shown as plain text.
                txtLink.Inlines.Add(_urlDisplay);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

    }
}
