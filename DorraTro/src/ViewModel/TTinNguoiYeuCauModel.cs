/*
 * View model for a form that collects a requester's contact details and request. Typed values live
 * in the txt* properties. SendYCau validates them and, while YCHChoCheck is true, copies them to
 * read-only result properties and sets DongY to "OK"; when YCHChoCheck is false it sets "NO.OK".
 * Changing YCHChoCheck also updates GuiYCauCommandEnabled so a bound control can follow it. Window
 * commands take the window as parameter and do nothing when it is null.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace DorraTro.ViewModel
{
    public class TTinNguoiYeuCauModel : BaseViewModel
    {
        public ICommand CloseWindowCommand { get; set; }
        public ICommand MaximizeWindowCommand { get; set; }
        public ICommand MinimizeWindowCommand { get; set; }
        public ICommand MouseMoveWindowCommand { get; set; }
        public ICommand GuiYCauCommand { get; set; }
        /// <summary>
        /// Starts true, matching GuiYCauCommandEnabled being set true in the constructor.
        /// </summary>
        private bool _yCHChoCheck = true;
        public bool YCHChoCheck
        {
            get { return _yCHChoCheck; }
            set
            {
                if (_yCHChoCheck != value)
                {
                    _yCHChoCheck = value;
                    // Runs before the change notification, so listeners of YCHChoCheck already see
                    // the updated GuiYCauCommandEnabled.
                    DoRefreshViewer();
                    OnPropertyChanged("YCHChoCheck");
                }
            }
        }
        private bool _guiYCauCommandEnabled;
        public bool GuiYCauCommandEnabled
        {
            get { return _guiYCauCommandEnabled; }
            set
            {
                if (_guiYCauCommandEnabled != value)
                {
                    _guiYCauCommandEnabled = value;
                    OnPropertyChanged("GuiYCauCommandEnabled");
                }
            }
        }
        public TTinNguoiYeuCauModel()
        {
            // Set explicitly because the backing field defaults to false while YCHChoCheck starts
            // true.
            GuiYCauCommandEnabled = true;
            CloseWindowCommand = new RelayCommand<System.Windows.Window>((p) =>
            {
                return true;
            }, (p) =>
            {
                if (p == null)
                    return;
                p.Close();
            });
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
            GuiYCauCommand = new RelayCommand<System.Windows.Window>((p) => { return true; }, (p) =>
            {
                // The window closes whenever one is passed, whatever SendYCau decided, so after a
                // failed validation DongY keeps its previous value, which is null on first use.
                SendYCau();
                if (p == null)
                    return;
                p.Close();
            });
        }
        /// <summary>
        /// Mirrors YCHChoCheck into GuiYCauCommandEnabled; the setter's equality check suppresses
        /// notification when nothing changes.
        /// </summary>
        public void DoRefreshViewer()
        {
            if (YCHChoCheck)
            {
                GuiYCauCommandEnabled = true;
            }
            else
            {
                GuiYCauCommandEnabled = false;
            }
        }
        public void SendYCau()
        {
            // A failed check returns before DongY is touched, so the result properties keep their
            // earlier values.
            if (!Validate())
                return;

            if (YCHChoCheck)
            {
                HoTen = txtHoTen;
                CongTy = txtDonVi;
                MST = txtMST;
                SoDienThoai = txtSoDT;
                Email = txtEmail;
                YCRieng = txtYCau;
                DongY = "OK";
            }
            else
            {
                // Declining records only the flag, and the contact fields are not copied.
                DongY = "NO.OK";
            }
        }
        private string _txthoTen = "";
        public string txtHoTen
        {
            get => _txthoTen;
            set
            {
                if (_txthoTen != value)
                {
                    _txthoTen = value;
                    OnPropertyChanged("txtHoTen");
                }
            }
        }
        private string _txtDonVi = "";
        public string txtDonVi
        {
            get => _txtDonVi;
            set
            {
                if (_txtDonVi != value)
                {
                    _txtDonVi = value;
                    OnPropertyChanged("txtDonVi");
                }
            }
        }
        private string _txtMST = "";
        public string txtMST
        {
            get => _txtMST;
            set
            {
                if (_txtMST != value)
                {
                    _txtMST = value;
                    OnPropertyChanged("txtMST");
                }
            }
        }
        private string _txtSoDT = "";
        public string txtSoDT
        {
            get => _txtSoDT;
            set
            {
                if (_txtSoDT != value)
                {
                    _txtSoDT = value;
                    OnPropertyChanged("txtSoDT");
                }
            }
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
        private string _txtYCau = "";
        public string txtYCau
        {
            get => _txtYCau;
            set
            {
                if (_txtYCau != value)
                {
                    _txtYCau = value;
                    OnPropertyChanged("txtYCau");
                }
            }
        }
        /// <summary>
        /// Private setters mean these are written only by SendYCau and can be read after the window
        /// closes.
        /// </summary>
        public string HoTen { get; private set; }
        public string CongTy { get; private set; }
        public string MST { get; private set; }
        public string SoDienThoai { get; private set; }
        public string Email { get; private set; }
        public string YCRieng { get; private set; }
        public string DongY { get; private set; }

        private bool Validate()
        {
            try
            {
                // Only a single space is cleared, and assigning through the property raises change
                // notification so the bound box empties too.
                if (txtHoTen != null && txtHoTen.Equals(" "))
                    txtHoTen = string.Empty;

                if (txtDonVi != null && txtDonVi.Equals(" "))
                    txtDonVi = string.Empty;

                if (txtMST != null && txtMST.Equals(" "))
                    txtMST = string.Empty;

                if (txtSoDT != null && txtSoDT.Equals(" "))
                    txtSoDT = string.Empty;

                if (txtEmail != null && txtEmail.Equals(" "))
                    txtEmail = string.Empty;

                if (txtYCau != null && txtYCau.Equals(" "))
                    txtYCau = string.Empty;

                // Fails only when both name and phone are empty, so a phone with no name passes;
                // txtDonVi, txtMST, txtEmail and txtYCau are never required.
                if ((string.IsNullOrEmpty(txtHoTen)) && (string.IsNullOrEmpty(txtSoDT)))
                {
                    String message = "Quý khách vui lòng nhập thông tin liên hệ (Tên và số Điện thoại)!!!";
                    String caption = "Contoso thông báo";
                    // The box is modal, so SendYCau continues only after it is dismissed.
                    MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            catch (Exception)
            {

            }
            // Exceptions from the block above are swallowed and the input is accepted.
            return true;
        }
    }
}
