/*
 * Backs a settings window that keeps one mail account's address and password in gmail_config.xml
 * in the application's base directory. The constructor calls Init before wiring any command, so
 * saved values are already in the bound properties when the window appears. The save command runs
 * LuuTaiKhoan, which overwrites the file. The password is stored only in encrypted form, and
 * errors are shown in message boxes instead of being thrown to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xaml;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace DorraTro.ViewModel
{
    public class EmailSettingViewModel : BaseViewModel
    {
        public ICommand CloseWindowCommand { get; set; }
        public ICommand MaximizeWindowCommand { get; set; }
        public ICommand MinimizeWindowCommand { get; set; }
        public ICommand MouseMoveWindowCommand { get; set; }
        public ICommand HDanGmailCommand { get; set; }
        public ICommand SaveWindowCommand { get; set; }
        public EmailSettingViewModel()
        {
            Init();
            CloseWindowCommand = new RelayCommand<Window>((p) => { return true; }, (p) => { if (p != null) p.Close(); });
            // Each press toggles between maximized and normal. The minimize command below follows
            // the same pattern, restoring a window that is already minimized.
            MaximizeWindowCommand = new RelayCommand<Window>((p) => { return true; }, (p) => { if (p != null) if (p.WindowState == WindowState.Maximized) p.WindowState = WindowState.Normal; else p.WindowState = WindowState.Maximized; });
            MinimizeWindowCommand = new RelayCommand<Window>((p) => { return true; }, (p) => { if (p != null) if (p.WindowState == WindowState.Minimized) p.WindowState = WindowState.Normal; else p.WindowState = WindowState.Minimized; });
            // DragMove moves the window with the mouse, and WPF only allows it while the left
            // button is held down.
            MouseMoveWindowCommand = new RelayCommand<Window>((p) => { return true; }, (p) => { if (p != null) p.DragMove(); });
            HDanGmailCommand = new RelayCommand<object>((p) => { return true; }, (p) => { HDanGmail(); });
            SaveWindowCommand = new RelayCommand<object>((p) => { return true; }, (p) => { LuuTaiKhoan(); });
        }
        public void HDanGmail()
        {
           
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template", "HuongDanCauHinhGmail.html");
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            };
            // UseShellExecute lets the shell open the HTML guide with its associated program.
            // Nothing checks that the file exists and nothing catches the error, so a missing file
            // makes Process.Start throw to the command's caller.
            Process.Start(psi);
        }
        private string _emailDuLieu = "";
        public string EmailDuLieu
        {
            get => _emailDuLieu;
            set
            {
                // Assigning an equal value raises no PropertyChanged event.
                if (_emailDuLieu != value)
                {
                    _emailDuLieu = value;
                    OnPropertyChanged("EmailDuLieu");
                }
            }
        }

        private string _passEmailDuLieu = "";
        public string PassEmailDuLieu
        {
            get => _passEmailDuLieu;
            set
            {
                if (_passEmailDuLieu != value)
                {
                    _passEmailDuLieu = value;
                    OnPropertyChanged("PassEmailDuLieu");
                }
            }
        }
        public void LuuTaiKhoan()
        {
            // The password is encrypted with DPAPI for the current Windows user, with no extra
            // entropy, then Base64-encoded so it fits in XML text. Only that user can decrypt it.
            // The email address is saved as plain text.
            try
            {
                // Đường dẫn file cấu hình
                string configPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gmail_config.xml");

                // Tạo XML
                XDocument xmlDocument = new XDocument(
                    new XElement("CauHinhGmail",
                        new XElement("Email", EmailDuLieu),
                        new XElement("Password", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(PassEmailDuLieu), null, DataProtectionScope.CurrentUser)))
                    )
                );

                // Ghi file
                xmlDocument.Save(configPath);

                MessageBox.Show("Lưu tài khoản Gmail thành công!", "GarroTia Invoice thông báo", MessageBoxButton.OK, MessageBoxImage.Information);

            }
            catch (Exception ex)
            {
                MessageBox.Show("Lỗi khi lưu thông tin: " + ex.Message, "GarroTia Invoice thông báo", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// This uses the same path that LuuTaiKhoan writes and Init reads.
        /// </summary>
        public bool KiemTraFileGmailConfigTonTai()
        {
            string configPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gmail_config.xml");
            return File.Exists(configPath);
        }
        public void Init()
        {
            try
            {

                // A missing file is not an error; both fields are simply cleared.
                if (KiemTraFileGmailConfigTonTai() == false) { EmailDuLieu = ""; PassEmailDuLieu = ""; }
                else
                {
                    string filePath = AppDomain.CurrentDomain.BaseDirectory + "gmail_config.xml";
                    // Đọc file XML
                    string xmlContent = File.ReadAllText(filePath);

                    // Load nội dung XML vào XmlDocument
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlContent);

                    // No namespaces are added, so the XPath matches plain element names. The //
                    // steps find the first Email or Password element anywhere below any
                    // CauHinhGmail element.
                    XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
                   
                    // Sử dụng XPath để trích xuất Giá trị    
                    var emailNode = xmlDoc.SelectSingleNode("//CauHinhGmail//Email", namespaceManager);
                    var emailValue = emailNode?.InnerText;

                    // lấy pass
                    var pass = xmlDoc.SelectSingleNode("//CauHinhGmail//Password", namespaceManager);
                    var passValue = pass?.InnerText;
                    EmailDuLieu = emailValue;
                    // The email is assigned before decryption. If decryption throws, for example
                    // because another user saved the file or the Password element is missing (a
                    // null value), the email stays loaded while the password keeps its previous
                    // value.
                    PassEmailDuLieu = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(passValue), null, DataProtectionScope.CurrentUser));

                }
            }
            catch (Exception ex)
            {
                // After a read error the view model is still created and its commands still work.
                MessageBox.Show("Lỗi khi đọc thông tin: " + ex.Message, "GarroTia Invoice thông báo", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
