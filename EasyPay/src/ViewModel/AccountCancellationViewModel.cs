/*
 * Drives an account deletion dialog: the user opens a confirmation panel and types an exact
 * localized phrase, and only then can send the deletion request for a NationUserAccount.
 * InputContent gates the button, and Cancellation checks the phrase again before posting the
 * account's access token as JSON. On a successful result the account is logged out and the dialog
 * is closed through CloseAction, which the dialog host supplies.
 */
using EasyPay.JsonModel;
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using RestSharp;
using System;
using System.Windows;
using DataFormat = RestSharp.DataFormat;

namespace EasyPay.ViewModel
{
    public class AccountCancellationViewModel : ViewModelBase, IDialogResultable<object>
    {
        private string inputContent;

        public string InputContent
        {
            get { return inputContent; }
            set 
            { 
                // The button is enabled only on an exact, case-sensitive match with the localized
                // AccountCancellationContent14 text; partial input or an extra space leaves it
                // disabled.
                Set(ref inputContent, value);
                if(value == LanguageHelper.GetValue("AccountCancellationContent14"))
                {
                    BtnDoCancellationIsEnabled = true;
                }
                else
                {
                    BtnDoCancellationIsEnabled = false;
                }
            }
        }

        private bool btnDoCancellationIsEnabled;

        public bool BtnDoCancellationIsEnabled
        {
            get { return btnDoCancellationIsEnabled; }
            set { Set(ref btnDoCancellationIsEnabled, value); }
        }

        private Visibility confirmVisibility = Visibility.Collapsed;

        public Visibility ConfirmVisibility 
        {
            get { return confirmVisibility; }
            set { Set(ref confirmVisibility, value); }
        }

        /// <summary>
        /// Timeout is in milliseconds, so a request gives up after 30 seconds; the Post call below
        /// blocks the calling thread until then.
        /// </summary>
        protected RestClient restClient = new RestClient() { Timeout = 30 * 1000 };

        public object Result { get; set; }

        /// <summary>
        /// Null until the dialog host assigns it; the null-conditional calls make closing do
        /// nothing in that case.
        /// </summary>
        public Action CloseAction { get; set; }

        public RelayCommand CancellationCommand { get; set; }

        public RelayCommand DisplayAccountCancellationCommand { get; set; }

        public RelayCommand CloseConfirmCommand { get; set; }

        public RelayCommand CloseCommand { get; set; }

        public AccountCancellationViewModel()
        {
            CancellationCommand = new RelayCommand(Cancellation);
            DisplayAccountCancellationCommand = new RelayCommand(DisplayAccountCancellation);
            CloseConfirmCommand = new RelayCommand(CloseConfirm);
            CloseCommand = new RelayCommand(Close);
        }

        /// <summary>
        /// The phrase is checked again here, so nothing is sent when the command runs with
        /// non-matching input. Accounts of any other type make this do nothing.
        /// </summary>
        private void Cancellation()
        {
            //DefaultAccount as NationUserAccount
            if (UserAccountHelper.DefaultAccount is NationUserAccount nationUserAccount && InputContent == LanguageHelper.GetValue("AccountCancellationContent14"))
            {
                try
                {
                    var requestBody = new LantanexJsonModel()
                    {
                        accessToken = nationUserAccount.accessToken
                    };

                    var cancellationRequest = new RestRequest("https://pay.paysvc.example/appPay/api/user/info/theCancellation", Method.POST, DataFormat.Json);
                    cancellationRequest.AddJsonBody(requestBody);
                    var response = restClient.Post<LantanexWrapPrivilegeJsonModel>(cancellationRequest);
                    // Logs out and closes only on a successful result. A failed result or an
                    // exception keeps the dialog open, so the user sees that nothing was deleted.
                    if (nationUserAccount.IsResultOK(response))
                    {
                        UserAccountHelper.DefaultAccount.UserLogoutAsync();
                        CloseAction?.Invoke();
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        private void DisplayAccountCancellation()
        {
            // Shows the confirmation panel; CloseConfirm hides it again and leaves InputContent as
            // it was.
            ConfirmVisibility = Visibility.Visible;
        }

        private void CloseConfirm()
        {
            ConfirmVisibility = Visibility.Collapsed;
        }

        private void Close()
        {
            CloseAction?.Invoke();
        }
    }
}
