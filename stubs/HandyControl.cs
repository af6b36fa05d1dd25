// Stand-in for HandyControl (not served here): the dialog members that EasyPay's view models call.
// Dialog.Show<T> builds the view, Initialize hands its DataContext to the caller, and
// GetResultAsync shows the view in a modal window of its own that closes when the view model's
// CloseAction runs; the task then ends with the view model's Result.
using System;
using System.Threading.Tasks;
using System.Windows;
using HandyControl.Controls;

namespace HandyControl.Tools.Extension
{
    public interface IDialogResultable<T>
    {
        T Result { get; set; }

        Action CloseAction { get; set; }
    }

    public static class DialogExtension
    {
        public static Dialog Initialize<TContext>(this Dialog dialog, Action<TContext> configure)
        {
            configure?.Invoke((TContext)dialog.View.DataContext);
            return dialog;
        }

        public static Task<TResult> GetResultAsync<TResult>(this Dialog dialog)
        {
            var window = new Window
            {
                Content = dialog.View,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Title = dialog.Token,
            };
            var resultable = (IDialogResultable<TResult>)dialog.View.DataContext;
            resultable.CloseAction = window.Close;
            window.ShowDialog();
            return Task.FromResult(resultable.Result);
        }
    }
}

namespace HandyControl.Controls
{
    public class Dialog
    {
        internal FrameworkElement View { get; private set; }

        internal string Token { get; private set; }

        /// <summary>
        /// Creates the view; token names the host that the dialog belongs to.
        /// </summary>
        public static Dialog Show<T>(string token = "") where T : FrameworkElement, new()
        {
            return new Dialog { View = new T(), Token = token };
        }
    }
}
