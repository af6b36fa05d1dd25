/*
 * Holds a converter that hides an element when a bound flag is true and shows it when false, and
 * the user info control, which builds its own UserInfoViewModel as its DataContext.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EasyPay.View
{
    public class VipShowConverter : IValueConverter
    {
        /// <summary>
        /// The value is cast straight to bool, so the binding must supply a bool; null or another
        /// type throws. ConvertBack throws, so the converter only suits one-way bindings.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// UserInfo.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfo : UserControl
    {
        public UserInfo()
        {
            InitializeComponent();

            this.DataContext = new ViewModel.UserInfoViewModel();
        }
    }
}
