/*
 * View model for a dialog that asks for an email address. Its window commands receive the window
 * as parameter and ignore null. OkCommand runs Ok, which validates txtEmail and, on success,
 * copies it to Email and sets DlieuEmail to "OK"; CloseWindowCommand sets "NO.OK" instead. Both
 * results have private setters, so they can be read from the instance after the window closes.
 */
using System;
using System.Windows.Input;
using System.Windows;

namespace DorraTro.ViewModel
{
    public class EmailSendMailKyFileViewModel : BaseViewModel
    {
        public ICommand MaximizeWindowCommand { get; set; }
        public ICommand MinimizeWindowCommand { get; set; }
        public ICommand MouseMoveWindowCommand { get; set; }
        public ICommand OkCommand { get; set; }
        public ICommand CloseWindowCommand { get; set; }
        public EmailSendMailKyFileViewModel()
        {
            MaximizeWindowCommand = new RelayCommand<System.Windows.Window>((p) =>
            {
                return true;
            }, (p) =>
            {
                if (p == null)
                    return;
                // Toggles between maximized and normal, so a minimized window is maximized.
                if (p.WindowState == WindowState.Maximized)
                    p.WindowState = WindowState.Normal;
                else
                    p.WindowState = WindowState.Maximized;
            });
            MinimizeWindowCommand = new RelayCommand<System.Windows.Window>((p) =>
            {
                return true;
            }, (p) =>
            {
                if (p == null)
                    return;
                // A second minimize request restores the window to normal.
                if (p.WindowState == WindowState.Minimized)
                    p.WindowState = WindowState.Normal;
                else
                    p.WindowState = WindowState.Minimized;
            });
            MouseMoveWindowCommand = new RelayCommand<System.Windows.Window>((p) =>
            {
                return true;
            }, (p) =>
            {
                if (p == null)
                    return;
                p.DragMove();
            });
            // The window closes only once Ok has accepted the address.
            OkCommand = new RelayCommand<System.Windows.Window>((p) => { return true; }, (p) =>
            {
                Ok();
                if (p == null || DlieuEmail != "OK")
                    return;
                p.Close();
            });
            CloseWindowCommand = new RelayCommand<System.Windows.Window>((p) => { return true; }, (p) =>
            {
                if (p == null)
                    return;
                // Marks the dialog as cancelled before closing, overwriting any earlier result.
                DlieuEmail = "NO.OK";
                p.Close();
            });
        }
        public void Ok()
        {
            if (!Validate())
                return;

            Email = txtEmail;
            DlieuEmail = "OK";
        }
        private string _txtEmail = "";
        public string txtEmail
        {
            get => _txtEmail;
            set
            {
                if (_txtEmail != value)
                {
                    _txtEmail = value;
                    OnPropertyChanged("txtEmail");
                }
            }
        }
        public string Email { get; private set; }
        /// <summary>
        /// Null until Ok succeeds or the window is cancelled.
        /// </summary>
        public string DlieuEmail { get; private set; }
        private bool Validate()
        {
            try
            {
                // Only a single space is cleared; other whitespace, such as two spaces, passes
                // validation as an address.
                if (txtEmail != null && txtEmail.Equals(" "))
                    txtEmail = string.Empty;

                if ((string.IsNullOrEmpty(txtEmail)))
                {
                    String message = "Quý khách vui lòng nhập Email để gửi File sau khi ký!!!";
                    String caption = "Contoso thông báo";
                    // The message box is modal, and returning false leaves DlieuEmail unchanged,
                    // so OkCommand keeps the window open.
                    MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            catch (Exception)
            {
            }
            // Any exception raised above is swallowed and the input counts as valid.
            return true;
        }
    }
}
