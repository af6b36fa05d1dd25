/*
 * Drives the QR payment dialog. Picking WeChat or Alipay fetches the pay link for Privilege from
 * the account and renders it as a PNG QR code, bound through QRCodeImage. Privilege must be set
 * before a pay type is chosen, as NationUserAccount.Purchase does. Closing runs CloseAction, which
 * the dialog host supplies, and Result is never set.
 */
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using QRCoder;
using Scanner_OCR_Tool;
using System;
using System.Windows.Media.Imaging;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// 扫码支付对话框：选择微信或支付宝，显示Privilege的支付链接二维码
    /// </summary>
    public class QRCodeViewModel : ViewModelBase, IDialogResultable<object>
    {
        public PrivilegeItem Privilege { get; set; }

        private BitmapImage qrCodeImage;

        /// <summary>
        /// 支付链接的二维码；没有链接时为null
        /// </summary>
        public BitmapImage QRCodeImage
        {
            get { return qrCodeImage; }
            set { Set(ref qrCodeImage, value); }
        }

        public RelayCommand<LoginType> SelectPayTypeCommand { get; set; }

        public RelayCommand CloseCommand { get; set; }

        public object Result { get; set; }

        public Action CloseAction { get; set; }

        public QRCodeViewModel()
        {
            SelectPayTypeCommand = new RelayCommand<LoginType>(SelectPayType);
            CloseCommand = new RelayCommand(() => CloseAction?.Invoke());
        }

        private async void SelectPayType(LoginType payType)
        {
            string link = null;
            // Only the nation account has a pay link.
            if (UserAccountHelper.DefaultAccount is NationUserAccount account)
            {
                // GetPayLinkAsync reads the pay type through the account rather than taking it as
                // an argument, so the type is handed over first.
                account.SetWin32PayType(() => payType);
                link = await account.GetPayLinkAsync(Privilege);
            }
            // Uses ECC level Q and 10 pixels per module; a failed request or another account kind
            // clears the image.
            QRCodeImage = link == null ? null : BitmapTool.Bytes2BitmapImage(PngByteQRCodeHelper.GetQRCode(link, QRCodeGenerator.ECCLevel.Q, 10));
        }
    }
}
