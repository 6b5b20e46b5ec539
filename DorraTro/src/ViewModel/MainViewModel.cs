/*
 * Loads an invoice-style XML file, recognizes its root element (HDon, TDiep, TKhai, TBao, CTu,
 * BBan or anything else), renders it to HTML with one of several XSLT files and points a WebView2
 * at the result. It also lets the user sign HDon and BBan documents with a certificate from the
 * current user's store and mail the signed files. Every flow passes through fixed files in the
 * application base directory: InvoiceTemp.xml holds the document being shown, the transforms write
 * Invoicetemp.html, and the view loads whatever path WebBrowser names. Callers must write
 * InvoiceTemp.xml before DocFileDuaVao runs, because its transforms read that file and not the
 * string passed in. Signing copies InvoiceTemp.xml into a dated folder under FileDaKy, adds an
 * XML-DSig signature, renders it again and attaches the folder's XML files to a mail. HtmlCheck
 * and XmlCheck choose between the rendered and the raw view, and the *CommandEnabled properties
 * tell bindings which actions the loaded document allows.
 */
using Microsoft.Web.WebView2.Wpf;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Xsl;
using Microsoft.Win32;
using RestSharp;
using DorraTro.View;
using Color = System.Windows.Media.Color;
using DataFormat = RestSharp.DataFormat;
using DataObject = System.Security.Cryptography.Xml.DataObject;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Rectangle = System.Windows.Shapes.Rectangle;
using Transform = System.Windows.Media.Transform;
using System.Security.Policy;

namespace DorraTro.ViewModel
{
    /// <summary>
    /// Derives from BaseViewModel, whose OnPropertyChanged every setter below calls to notify
    /// bindings. Almost all state lives in instance fields and fixed temp files that the open,
    /// refresh, sign and mail methods read and overwrite in turn, so those methods depend on each
    /// other's side effects rather than on return values.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
		#region "Khai báo biến"

		private string _webBrowser = "";
        private WebView2 _webView;
        /// <summary>
        /// At most one of these two flags is true after either setter has run. HTML mode is the
        /// starting state, so the constructor's HtmlCheck = true finds no change and triggers no
        /// refresh.
        /// </summary>
        private bool _xmlCheck = false;
        private bool _htmlCheck = true;
        /// <summary>
        /// Backing fields of the *CommandEnabled properties. All start false, and DocFileDuaVao,
        /// DoRefreshViewer and SignFile set them per document type.
        /// </summary>
        private bool _validSigCommandEnabled;
        private bool _isSignCommandEnabled;
        private bool _pdfDowloadsCommandEnabled;
        private bool _pdfDowloadCommandEnabled;
        private bool _checkHDTCTCommandEnabled;
        private bool _printFileCommandEnabled;
        /// <summary>
        /// These start as the bare base directory and become full file paths (InvoiceTemp.xml,
        /// Invoicetemp.html, Invoicetemp.pdf) once OpenFileCommand or OpenXML runs. The XML-mode
        /// branches of both refresh methods hand xmlTempPath straight to WebBrowser, so before any
        /// file is opened they point the view at the directory itself.
        /// </summary>
        string xmlTempPath = AppDomain.CurrentDomain.BaseDirectory;
        string htmlTempPath = AppDomain.CurrentDomain.BaseDirectory;
        string pdfTempPath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Stylesheet paths under the Xslt folder next to the executable. The first one is written
        /// at run time: DocFileDuaVao saves the stylesheet text returned by the invoice view
        /// service to it and then loads it from there.
        /// </summary>
        public string XsltGarroTia = AppDomain.CurrentDomain.BaseDirectory + @"Xslt\Xslt.xslt";
        public string GTGT = AppDomain.CurrentDomain.BaseDirectory + @"Xslt\GTGT.xslt";
        public string BanHang = AppDomain.CurrentDomain.BaseDirectory + @"Xslt\BanHang.xslt";
        public string PXK = AppDomain.CurrentDomain.BaseDirectory + @"Xslt\PXK.xslt";
        /// <summary>
        /// CTu renders CTu documents, BBan renders BBan records for a single MSTTCGP value, Mau01
        /// renders TKhai forms, and Mau04 and Mau04_TBCQT render the two accepted TBao MSo codes.
        /// </summary>
        public string CTu = AppDomain.CurrentDomain.BaseDirectory + @"Xslt\CTu.xslt";
        public string BBan = AppDomain.CurrentDomain.BaseDirectory + @"Xslt\BBan.xslt";
        public string Mau01 = AppDomain.CurrentDomain.BaseDirectory + @"Xslt\Mau01.xslt";
        public string Mau04 = AppDomain.CurrentDomain.BaseDirectory + @"Xslt\Mau04.xslt";
        public string Mau04_TBCQT = AppDomain.CurrentDomain.BaseDirectory + @"Xslt\Mau04_TBCQT.xslt";
        /// <summary>
        /// HtmlView names the same file the transforms write as path1, so pointing WebBrowser at it
        /// after a transform shows fresh output. Because the string is identical on every open, the
        /// WebBrowser setter sees no change the second time, and OpenFileCommand therefore calls
        /// RefreshWebView itself.
        /// </summary>
        public string HtmlView = AppDomain.CurrentDomain.BaseDirectory + @"Invoicetemp.html";
        /// <summary>
        /// Xml and SpathXml both name InvoiceTemp.xml, the working copy. The status-3 branch of
        /// DocFileDuaVao reloads it through Xml, and both signing flows read it through SpathXml.
        /// </summary>
        public string Xml = AppDomain.CurrentDomain.BaseDirectory + @"InvoiceTemp.xml";
        public string FolderCaptcha = AppDomain.CurrentDomain.BaseDirectory + @"\FolderCaptcha";
        /// <summary>
        /// Copy of the document that SenMailYeuCau attaches to a support request. It is rewritten
        /// on every request.
        /// </summary>
        private string SpathFileXmlYC = AppDomain.CurrentDomain.BaseDirectory + @"FileXmlYCTemp.xml";
        /// <summary>
        /// Dated output folder under FileDaKy, set by the signing flows. The mail methods attach
        /// every .xml file found directly in it, so it must be assigned before they run.
        /// </summary>
        private string ZipPath = "";
        /// <summary>
        /// Path of the signed output without extension. Every reader and writer appends ".xml" to
        /// it. It keeps this Draft default until a signing flow assigns a FileDaKy path.
        /// </summary>
        private string Spath = AppDomain.CurrentDomain.BaseDirectory + "/Draft";
        /// <summary>
        /// Mail subject and record titles. The mail methods fill them just before building a
        /// message, and SenMailYeuCau sends whatever subject was last left here, which is empty at
        /// start.
        /// </summary>
        private string subject = "";
        private string TenBBan = "";
        private string TenBBanTiengAnh = "";
        /// <summary>
        /// Tax code and common name cut from the chosen certificate's subject. valueMST is compared
        /// with the buyer MST before signing, and valueCN is written into the BBan's
        /// NMua/TTKhac/TTin/DLieu.
        /// </summary>
        private string valueMST = "";
        private string valueCN = "";
        private string SpathXml = AppDomain.CurrentDomain.BaseDirectory + @"InvoiceTemp.xml";
        /// <summary>
        /// Root under which FileDaKy, the only folder KiemTraDuongDanLuu accepts for signed output,
        /// is created.
        /// </summary>
        private string Ipath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Certificate picked in the latest signing dialog. SignHDonXML and SignBBanXML read it, so
        /// one of the two signing flows must set it first.
        /// </summary>
        X509Certificate2 _x509;
        #endregion

		#region "Khai báo 1 điều kiện mặc định 1 lần"
		/// <summary>
		/// Shape of the JSON reply from the invoice view endpoint. Newtonsoft.Json fills it by
		/// property name. DocFileDuaVao reads only data.
		/// </summary>
		public class ApiResponse
        {
            public int code { get; set; }
            public string message { get; set; }
            public ApiResponseData data { get; set; }
            public int invoice_number_before { get; set; }
            public int invoice_number_after { get; set; }
        }

        /// <summary>
        /// xslt_content is saved as the stylesheet file and status chooses the rendering: 1 renders
        /// as is, 3 adds a HUY mark first, and any other value renders nothing.
        /// </summary>
        public class ApiResponseData
        {
            public string xml_content { get; set; }
            public string xslt_content { get; set; }
            public int status { get; set; }
        }

        /// <summary>
        /// Request body. RestSharp serializes it to JSON with the single key search_invoice_id,
        /// taken from the invoice's TTKhac/TTin/DLieu.
        /// </summary>
        public class TraCuuTTinHDRequest
        {
            public string search_invoice_id { get; set; }
        }

        public class TraCuuTTinHDResponse
        {
            public int code { get; set; }
            public string message { get; set; }
            public TraCuuTTinHDData data { get; set; }
        }

        public class TraCuuTTinHDData
        {
            public string SuccessList { get; set; }
            public string FailList { get; set; }
        }

        #endregion

		#region "Hàm MainViewModel"
		/// <summary>
		/// Removes the previous session's temp files through Init before any command exists, then
		/// starts with every document action disabled. The HtmlCheck assignment before it finds the
		/// field already true, so it neither raises PropertyChanged nor calls DoRefreshViewer.
		/// </summary>
		public MainViewModel()
        {
			HtmlCheck = true;
			Init();
			// Each field is already false, so these setters raise no notifications and only
			// restate the starting state.
			IsSignCommandEnabled = false;
            ValidSigCommandEnabled = false;
            PdfDowloadCommandEnabled = false;
            PdfDowloadsCommandEnabled = false;
            CheckHDTCTCommandEnabled = false;
            PrintFileCommandEnabled = false;
            // The window commands take the Window as their parameter and do nothing for null.
            // Every can-execute lambda here returns true, so the buttons are never disabled
            // through the commands themselves.
            CloseWindowCommand = new RelayCommand<Window>((p) => { return true; }, (p) =>
            {
                if (p != null)
                {
                    p.Close();
                }
            });
            // Toggles between Maximized and Normal. A minimized window goes to Maximized, not back
            // to Normal.
            MaximizeWindowCommand = new RelayCommand<Window>((p) => { return true; }, (p) =>
            {
                if (p != null)
                {
                    if (p.WindowState != WindowState.Maximized)
                        p.WindowState = WindowState.Maximized;
                    else
                        p.WindowState = WindowState.Normal;
                }
            });
            // Toggles between Minimized and Normal. A maximized window goes to Minimized, and the
            // next call restores it to Normal rather than Maximized.
            MinimizeWindowCommand = new RelayCommand<Window>((p) => { return true; }, (p) =>
            {
                if (p != null)
                {
                    if (p.WindowState != WindowState.Minimized)
                        p.WindowState = WindowState.Minimized;
                    else
                        p.WindowState = WindowState.Normal;
                }
            });
            // DragMove throws InvalidOperationException unless the primary mouse button is down,
            // so this command only works when raised from a mouse-down gesture.
            MouseMoveWindowCommand = new RelayCommand<Window>((p) => { return true; },
                (p) => { if (p != null) { p.DragMove(); } });
            // Loads a user-picked XML file. It switches to HTML mode, removes the previous temp
            // outputs, saves the parsed document as InvoiceTemp.xml and then renders it. The save
            // must come before DocFileDuaVao, because every transform there reads the file and not
            // the string.
            OpenFileCommand = new RelayCommand<Window>((p) => { return true; }, (p) =>
            {
                #region 
                // If XML mode was on, this assignment runs DoRefreshViewer on the previously
                // loaded document, which still exists because the deletes come after it.
                HtmlCheck = true;
                xmlTempPath = AppDomain.CurrentDomain.BaseDirectory + "InvoiceTemp.xml";
                htmlTempPath = AppDomain.CurrentDomain.BaseDirectory + "Invoicetemp.html";
                pdfTempPath = AppDomain.CurrentDomain.BaseDirectory + "Invoicetemp.pdf";
                // File.Delete does nothing when a file is missing, so these deletes also work on
                // the first open.
                File.Delete(xmlTempPath);
                File.Delete(htmlTempPath);
                File.Delete(pdfTempPath);
                System.Windows.Forms.OpenFileDialog choofdlog = new System.Windows.Forms.OpenFileDialog();
                choofdlog.Filter = "XML Files|*.xml";
                if (choofdlog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // ReadAllText and LoadXml throw on an unreadable or malformed file, and
                    // nothing in this command catches that.
                    string xmlFile = System.IO.File.ReadAllText(choofdlog.FileName);
                    XmlDocument DLieu_XML = new XmlDocument();
                    DLieu_XML.LoadXml(xmlFile);
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(DLieu_XML.NameTable);
                    // InnerXml serializes the parsed document, so InvoiceTemp.xml keeps the
                    // declaration and processing instructions but loses insignificant whitespace
                    // from the original.
                    System.IO.File.WriteAllText(xmlTempPath, DLieu_XML.InnerXml);
                    // HtmlCheck was forced true above, so this is the branch that runs.
                    // RefreshWebView follows because DocFileDuaVao often assigns the same HtmlView
                    // string as before, and the setter treats that as no change.
                    if (HtmlCheck)
                    {
                        DocFileDuaVao(xmlFile);
                        RefreshWebView();
                    }
                    else if (XmlCheck)
                    {
                        WebBrowser = xmlTempPath;
                    }
                }
                else
                {
                    // A cancelled dialog leaves every document action disabled, since the temp
                    // files of the previous document are already gone.
                    IsSignCommandEnabled = false;
                    ValidSigCommandEnabled = false;
                    PdfDowloadCommandEnabled = false;
                    PdfDowloadsCommandEnabled = false;
                    CheckHDTCTCommandEnabled = false;
                    PrintFileCommandEnabled = false;
                }
                #endregion
            });
            // Opens DSTokenWindow modally; this view model passes it nothing and reads nothing
            // back.
            ValidSigCommand = new RelayCommand<Window>((p) => { return true; }, (p) =>
            {
                #region 

                DSTokenWindow win = new DSTokenWindow();
                win.ShowDialog();

                #endregion
            });
            // Delegates to SignFile, which chooses the signing flow from the document type.
            SignCommand = new RelayCommand<Window>((p) => { return true; }, (p) =>
            {
                #region
                SignFile();
                #endregion
            });
        }

		#endregion

		#region "Mở File XML"
		/// <summary>
		/// Loads a file given by path, without a dialog. It follows the same steps as
		/// OpenFileCommand but does not switch to HTML mode or force a reload, so the view updates
		/// only if DocFileDuaVao changes the WebBrowser string.
		/// </summary>
		public void OpenXML(string xmlFile)
        {
            xmlTempPath = AppDomain.CurrentDomain.BaseDirectory + "InvoiceTemp.xml";
            htmlTempPath = AppDomain.CurrentDomain.BaseDirectory + "Invoicetemp.html";
            File.Delete("InvoiceTemp.xml");
            File.Delete("Invoicetemp.html");
            string xmlFile2 = System.IO.File.ReadAllText(xmlFile);
            XmlDocument DLieu_XML = new XmlDocument();
            DLieu_XML.LoadXml(xmlFile2);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(DLieu_XML.NameTable);
            // Written before DocFileDuaVao for the same reason as in OpenFileCommand: its
            // transforms read InvoiceTemp.xml.
            System.IO.File.WriteAllText(xmlTempPath, DLieu_XML.InnerXml);
            DocFileDuaVao(xmlFile2);
        }

        /// <summary>
        /// Points the view at the temp XML or the temp HTML according to the mode, without parsing
        /// or transforming anything. With both flags false it leaves WebBrowser untouched.
        /// </summary>
        public void DoRefreshViewer2()
        {
            if (XmlCheck)
            {
                WebBrowser = xmlTempPath;
            }
            else if (HtmlCheck)
            {
                WebBrowser = htmlTempPath;
            }
        }

		#region "Hàm Hiện thị loại file trên ViewerWindow"
		/// <summary>
		/// Reloads the page the WebView2 already shows. The null-conditional calls make this a
		/// no-op until a WebView is assigned and its CoreWebView2 is initialized.
		/// </summary>
		private void RefreshWebView()
        {
            WebView?.CoreWebView2?.Reload();
        }

        public string WebBrowser
        {
            get
            {
                return _webBrowser;
            }
            set
            {
                if (_webBrowser != value)
                {
                    _webBrowser = value;
                    RefreshWebView(); // Thêm dòng này để tải lại WebView khi WebBrowser thay đổi
                    OnPropertyChanged("WebBrowser");
                }
            }
        }
        /// <summary>
        /// Holds the WebView2 control handed in from the view. Assigning a new control reloads
        /// whatever page that control already has.
        /// </summary>
        public WebView2 WebView
        {
            get
            {
                return _webView;
            }
            set
            {
                if (_webView != value)
                {
                    _webView = value;
                    RefreshWebView();
                    OnPropertyChanged("WebView");
                }
            }
        }

        /// <summary>
        /// Runs from both mode setters. XML mode shows the temp XML. HTML mode rereads
        /// InvoiceTemp.xml, which must already exist, classifies it with a smaller table than
        /// DocFileDuaVao, and picks an output path. Only the BBan branch runs a transform; the
        /// others show whatever Invoicetemp.html or the pdf already holds.
        /// </summary>
        public void DoRefreshViewer()
        {
            if (XmlCheck)
            {
                WebBrowser = xmlTempPath;
            }
            else if (HtmlCheck)
            {
                #region
                string path = AppDomain.CurrentDomain.BaseDirectory + "InvoiceTemp.xml";
                string path1 = AppDomain.CurrentDomain.BaseDirectory + "Invoicetemp.html";
                string path1pdf = AppDomain.CurrentDomain.BaseDirectory + "InvoiceTemp.pdf";
                string xmlFile2 = System.IO.File.ReadAllText(path);
                XmlDocument DLieu_XML = new XmlDocument();
                DLieu_XML.LoadXml(xmlFile2);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(DLieu_XML.NameTable);
                // ChildNodes includes the XML declaration (named "xml") and processing
                // instructions such as xml-stylesheet, so up to two leading nodes are skipped
                // before the root is matched. Example: <?xml?><?xml-stylesheet?><HDon> gives xml,
                // xml-stylesheet, HDon and the type HDon.
                string nodeName1 = DLieu_XML.ChildNodes[0].Name;
                string XML_Type = "";
                if (nodeName1.Equals("xml") || nodeName1.Equals("xml-stylesheet"))
                {
                    string nodeName2 = DLieu_XML.ChildNodes[1].Name;
                    // After two leading nodes, only HDon is recognized here. Any other third node
                    // leaves XML_Type empty, which reaches the final else and shows the HTML file.
                    if (nodeName2.Equals("xml") || nodeName2.Equals("xml-stylesheet"))
                    {
                        string nodeName3 = DLieu_XML.ChildNodes[2].Name;
                        if (nodeName3.Equals("HDon"))
                        {
                            XML_Type = "HDon";
                        }
                    }
                    else
                    {
                        if (nodeName2.Equals("HDon"))
                        {
                            XML_Type = "HDon";
                        }
                        else if (nodeName2.Equals("TDiep"))
                        {
                            XML_Type = "TDiep";
                        }
                        else if (nodeName2.Equals("BBan"))
                        {
                            XML_Type = "BBan";
                        }
                    }
                }
                else if (nodeName1.Equals("HDon"))
                {
                    XML_Type = "HDon";
                }
                else if (nodeName1.Equals("TDiep"))
                {
                    XML_Type = "TDiep";
                }
                else if (nodeName1.Equals("BBan"))
                {
                    XML_Type = "BBan";
                }
                else
                {
                    // Both KoPhaiHDon and an empty type end in the last else below.
                    XML_Type = "KoPhaiHDon";
                }
                if (XML_Type == "HDon")
                {
                    // Unprefixed names in these XPaths match only elements in no namespace, so
                    // nsmgr adds nothing. A missing MSTTCGP makes MST_TCGP null, and the HTML path
                    // is chosen.
                    XmlNode mst = DLieu_XML.SelectSingleNode("//HDon//DLHDon//TTChung//MSTTCGP", nsmgr);
                    string MST_TCGP = mst?.InnerText;
                    // Two fixed MSTTCGP values send the view to the pdf path. Every other value,
                    // including a missing node, goes to the HTML file.
                    if (MST_TCGP == "0101243150")
                    {
                        WebBrowser = path1pdf;
                    }
                    else if (MST_TCGP == "0101360697")
                    {
                        WebBrowser = path1pdf;
                    }
                    else
                    {
                        WebBrowser = path1;
                    }
                }
                else if (XML_Type == "TDiep")
                {
                    // Overwrites InvoiceTemp.xml with the contents of the first DLieu element
                    // anywhere in the message. After one refresh the file therefore holds the
                    // inner HDon, and the next refresh takes the HDon branch. Without a DLieu, the
                    // as-cast gives null and the next line throws.
                    XmlElement TDiep = DLieu_XML.SelectSingleNode("//DLieu") as XmlElement;
                    System.IO.File.WriteAllText(path, TDiep.InnerXml);
                    string nodeName = TDiep.ChildNodes[0].Name;
                    if (nodeName.Equals("HDon"))
                    {
                        // An XPath starting with // searches the whole owner document, whichever
                        // node it is called on, so both lookups read the original message. A first
                        // child other than HDon sets no target.
                        string TTin = TDiep.SelectSingleNode("//HDon//DLHDon//TTChung//KHMSHDon", nsmgr).InnerText;
                        XmlNode mst = DLieu_XML.SelectSingleNode("//HDon//DLHDon//TTChung//MSTTCGP", nsmgr);
                        string MST_TCGP = mst?.InnerText;
                        if (MST_TCGP == "0101243150")
                        {
                            WebBrowser = path1pdf;
                        }
                        else if (MST_TCGP == "0101360697")
                        {
                            WebBrowser = path1pdf;
                        }
                        else
                        {
                            WebBrowser = path1;
                        }
                    }
                }
                else if (XML_Type == "BBan")
                {
                    // A BBan re-enables validation, signing and printing. It is rendered again
                    // only for one fixed MSTTCGP value; any other value shows a notice and then
                    // the raw XML.
                    ValidSigCommandEnabled = true;
                    IsSignCommandEnabled = true;
                    PrintFileCommandEnabled = true;
                    PdfDowloadCommandEnabled = false;
                    PdfDowloadsCommandEnabled = false;
                    CheckHDTCTCommandEnabled = false;
                    // Unlike the HDon lookups, this read has no null check, so a BBan without
                    // MSTTCGP throws here.
                    string maSoThue = DLieu_XML.SelectSingleNode("//BBan//DLBBan//TTChung//MSTTCGP", nsmgr).InnerText;
                    if (maSoThue == "0314185087")
                    {
                        XslCompiledTransform transform = new XslCompiledTransform();
                        transform.Load(BBan);
                        transform.Transform(path, path1);
                        WebBrowser = HtmlView;
                    }
                    else
                    {
                        string Thongbao = "Định dạng file chưa được Đon vị giải pháp GarroTia hỗ trợ \n";
                        Thongbao += "\n";
                        Thongbao += "GarroTia sẽ hỗ trợ view dưới dạng các node của xml";
                        string Caption = "GarroTia Online thông báo";
                        MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                        #region 
                        // Removes up to two leading declaration or stylesheet nodes and rewrites
                        // InvoiceTemp.xml, so the raw view shows only the root element. After the
                        // first RemoveChild, the former second node sits at index 0, which is why
                        // ChildNodes[0] is tested again. When the root came first, the file is
                        // shown unchanged.
                        if (nodeName1.Equals("xml") || nodeName1.Equals("xml-stylesheet"))
                        {
                            DLieu_XML.RemoveChild(DLieu_XML.ChildNodes[0]);
                            string nodeName2 = DLieu_XML.ChildNodes[0].Name;
                            if (nodeName2.Equals("xml") || nodeName2.Equals("xml-stylesheet"))
                            {
                                DLieu_XML.RemoveChild(DLieu_XML.ChildNodes[0]);
                                System.IO.File.WriteAllText(path, DLieu_XML.InnerXml);
                                WebBrowser = path;

                            }
                            else
                            {
                                System.IO.File.WriteAllText(path, DLieu_XML.InnerXml);
                                WebBrowser = path;

                            }
                        }
                        else
                        {
                            WebBrowser = path;

                        }
                        #endregion
                    }
                }
                else
                {
                    // Reached for KoPhaiHDon and for an unrecognized type, and shows the HTML file
                    // as it stands.
                    WebBrowser = path1;
                }
                #endregion
            }
        }
        #endregion
        #endregion

        #region "Hàm checkbox"
        /// <summary>
        /// The field is written before the cross-assignment, so the nested setter already sees the
        /// new state. Turning XmlCheck on sets HtmlCheck off; that setter runs DoRefreshViewer with
        /// XmlCheck already true, and this setter then runs it again with the same result. Turning
        /// it off with HtmlCheck already false leaves both false, and the refresh changes nothing.
        /// </summary>
        public bool XmlCheck
        {
            get
            {
                return _xmlCheck;
            }
            set
            {
                if (_xmlCheck != value)
                {
                    _xmlCheck = value;
                    if (_xmlCheck) HtmlCheck = false;
                    DoRefreshViewer();
                    OnPropertyChanged("XmlCheck");
                }
            }
        }

        /// <summary>
        /// Mirror of XmlCheck. Example: with XmlCheck on, setting HtmlCheck true stores true,
        /// XmlCheck = false then runs DoRefreshViewer in HTML mode, and this setter runs it a
        /// second time. Both runs reread InvoiceTemp.xml, which must exist by then.
        /// </summary>
        public bool HtmlCheck
        {
            get
            {
                return _htmlCheck;
            }
            set
            {
                if (_htmlCheck != value)
                {
                    _htmlCheck = value;
                    if (_htmlCheck) XmlCheck = false;
                    DoRefreshViewer();
                    OnPropertyChanged("HtmlCheck");
                }
            }
        }
        #endregion

        #region "Hàm Button"
        /// <summary>
        /// Command properties for bindings, assigned in the constructor.
        /// </summary>
        public ICommand CloseWindowCommand { get; set; }
        public ICommand MaximizeWindowCommand { get; set; }
        public ICommand MinimizeWindowCommand { get; set; }
        public ICommand MouseMoveWindowCommand { get; set; }
        public ICommand OpenFileCommand { get; set; }
        public ICommand PrintFileCommand { get; set; }
        public ICommand ValidSigCommand { get; set; }
        public ICommand SignCommand { get; set; }
        /// <summary>
        /// Each enable flag raises PropertyChanged only when its value changes, so a branch that
        /// clears a flag and sets it again, as the TDiep branch does, notifies at most twice.
        /// </summary>
        public bool ValidSigCommandEnabled
        {
            get { return _validSigCommandEnabled; }
            set
            {
                if (_validSigCommandEnabled != value)
                {
                    _validSigCommandEnabled = value;
                    OnPropertyChanged("ValidSigCommandEnabled");
                }
            }
        }
        /// <summary>
        /// Set true after an HDon, a TDiep carrying an HDon, or a BBan is loaded, and false for
        /// every other type that DocFileDuaVao handles explicitly.
        /// </summary>
        public bool IsSignCommandEnabled
        {
            get { return _isSignCommandEnabled; }
            set
            {
                if (_isSignCommandEnabled != value)
                {
                    _isSignCommandEnabled = value;
                    OnPropertyChanged("IsSignCommandEnabled");
                }
            }
        }
        public bool PdfDowloadsCommandEnabled
        {
            get { return _pdfDowloadsCommandEnabled; }
            set
            {
                if (_pdfDowloadsCommandEnabled != value)
                {
                    _pdfDowloadsCommandEnabled = value;
                    OnPropertyChanged("PdfDowloadsCommandEnabled");
                }
            }
        }
        public bool PdfDowloadCommandEnabled
        {
            get { return _pdfDowloadCommandEnabled; }
            set
            {
                if (_pdfDowloadCommandEnabled != value)
                {
                    _pdfDowloadCommandEnabled = value;
                    OnPropertyChanged("PdfDowloadCommandEnabled");
                }
            }
        }

        public bool CheckHDTCTCommandEnabled
        {
            get { return _checkHDTCTCommandEnabled; }
            set
            {
                if (_checkHDTCTCommandEnabled != value)
                {
                    _checkHDTCTCommandEnabled = value;
                    OnPropertyChanged("CheckHDTCTCommandEnabled");
                }
            }
        }
        /// <summary>
        /// Set together with IsSignCommandEnabled for HDon and BBan documents.
        /// </summary>
        public bool PrintFileCommandEnabled
        {
            get { return _printFileCommandEnabled; }
            set
            {
                if (_printFileCommandEnabled != value)
                {
                    _printFileCommandEnabled = value;
                    OnPropertyChanged("PrintFileCommandEnabled");
                }
            }
        }
        #endregion

		#region "Hàm Shared"
		/// <summary>
		/// Keeps the part of a timestamp before the first 'T' (the whole string when there is
		/// none), parses it as yyyy-MM-dd and returns the following day as dd/MM/yyyy. Input that
		/// does not parse comes back as that date part, unchanged. The day is added after parsing,
		/// so the last day of a month rolls into the next month and year end rolls the year. A null
		/// argument throws on Split.
		/// </summary>
		public static string ConvertDate(string ngayStr)
        {
            string[] parts = ngayStr.Split('T');

            string date = parts[0];

            // Exact parsing rejects variants such as single-digit months or extra text after the
            // date, and those take the else branch.
            if (DateTime.TryParseExact(date, "yyyy-MM-dd", null, DateTimeStyles.None, out DateTime ngay))
            {
                DateTime ngayMoi = ngay.AddDays(1);
                // In a custom format '/' stands for the culture's date separator, so a culture
                // with a different separator prints that one instead of a slash.
                string ngayMoiStr = ngayMoi.ToString("dd/MM/yyyy");
                return ngayMoiStr;
            }
            else
            {
                return date;
            }
        }

        /// <summary>
        /// Main rendering path. It parses the given text only to classify the root; every transform
        /// reads InvoiceTemp.xml, so the caller must have written the same document there first.
        /// Each type sets which actions are enabled, picks a stylesheet or a fallback and sets
        /// WebBrowser. An unrecognized root is passed to an external viewer, or the user is asked
        /// to send a support request by mail.
        /// </summary>
        public void DocFileDuaVao(string xmlFile)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "InvoiceTemp.xml";
            string path1 = AppDomain.CurrentDomain.BaseDirectory + "Invoicetemp.html";
            string pdfPath1 = AppDomain.CurrentDomain.BaseDirectory + "Invoicetemp.pdf";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlFile);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            // Up to two leading declaration or stylesheet nodes are skipped, then six root names
            // are matched, and anything else becomes KHTro. Example: <?xml?><TKhai> gives
            // nodeName2 TKhai and the TKhai branch.
            string nodeName1 = xmlDoc.ChildNodes[0].Name;
            string XML_Type = "";
            if (nodeName1.Equals("xml") || nodeName1.Equals("xml-stylesheet"))
            {
                string nodeName2 = xmlDoc.ChildNodes[1].Name;
                if (nodeName2.Equals("xml") || nodeName2.Equals("xml-stylesheet"))
                {
                    string nodeName3 = xmlDoc.ChildNodes[2].Name;
                    if (nodeName3.Equals("HDon"))
                    {
                        XML_Type = "HDon";
                    }
                    else if (nodeName3.Equals("TDiep"))
                    {
                        XML_Type = "TDiep";
                    }
                    else if (nodeName3.Equals("CTu"))
                    {
                        XML_Type = "CTu";
                    }
                    else if (nodeName3.Equals("TKhai"))
                    {
                        XML_Type = "TKhai";
                    }
                    else if (nodeName3.Equals("TBao"))
                    {
                        XML_Type = "TBao";
                    }
                    else if (nodeName3.Equals("BBan"))
                    {
                        XML_Type = "BBan";
                    }
                    else
                    {
                        XML_Type = "KHTro";
                    }

                }
                else
                {
                    if (nodeName2.Equals("HDon"))
                    {
                        XML_Type = "HDon";
                    }
                    else if (nodeName2.Equals("TDiep"))
                    {
                        XML_Type = "TDiep";
                    }
                    else if (nodeName2.Equals("CTu"))
                    {
                        XML_Type = "CTu";
                    }
                    else if (nodeName2.Equals("TKhai"))
                    {
                        XML_Type = "TKhai";
                    }
                    else if (nodeName2.Equals("TBao"))
                    {
                        XML_Type = "TBao";
                    }
                    else if (nodeName2.Equals("BBan"))
                    {
                        XML_Type = "BBan";
                    }
                    else
                    {
                        XML_Type = "KHTro";
                    }
                }
            }
            else if (nodeName1.Equals("HDon"))
            {
                XML_Type = "HDon";
            }
            else if (nodeName1.Equals("TDiep"))
            {
                XML_Type = "TDiep";
            }
            else if (nodeName1.Equals("CTu"))
            {
                XML_Type = "CTu";
            }
            else if (nodeName1.Equals("TKhai"))
            {
                XML_Type = "TKhai";
            }
            else if (nodeName1.Equals("TBao"))
            {
                XML_Type = "TBao";
            }
            else if (nodeName1.Equals("BBan"))
            {
                XML_Type = "BBan";
            }
            else
            {
                XML_Type = "KHTro";
            }

            if (XML_Type == "HDon")
            {
                #region
                // An HDon enables validation, signing and printing and clears the other three
                // actions.
                ValidSigCommandEnabled = true;
                IsSignCommandEnabled = true;
                PrintFileCommandEnabled = true;
                PdfDowloadCommandEnabled = false;
                PdfDowloadsCommandEnabled = false;
                CheckHDTCTCommandEnabled = false;
                // KHMSHDon must exist, since InnerText is read without a null check. MSTTCGP may
                // be missing, and then MST_TCGP is null.
                string PHBan = xmlDoc.SelectSingleNode("//HDon//DLHDon//TTChung//KHMSHDon", nsmgr).InnerText;
                XmlNode mst = xmlDoc.SelectSingleNode("//HDon//DLHDon//TTChung//MSTTCGP", nsmgr);
                string MST_TCGP = mst?.InnerText;
                // Without MSTTCGP, the stylesheet comes from KHMSHDon alone: "1" uses GTGT, "2"
                // BanHang and "6" PXK. Any other value runs no transform and leaves WebBrowser
                // unchanged.
                if (MST_TCGP == null)
                {
                    if (PHBan.Equals("1"))
                    {
                        XslCompiledTransform transform = new XslCompiledTransform();
                        transform.Load(GTGT);
                        transform.Transform(path, path1);
                        WebBrowser = HtmlView;
                    }
                    else if (PHBan.Equals("2"))
                    {
                        XslCompiledTransform transform = new XslCompiledTransform();
                        transform.Load(BanHang);
                        transform.Transform(path, path1);
                        WebBrowser = HtmlView;
                    }
                    else if (PHBan.Equals("6"))
                    {
                        XslCompiledTransform transform = new XslCompiledTransform();
                        transform.Load(PXK);
                        transform.Transform(path, path1);
                        WebBrowser = HtmlView;
                    }
                }
                else
                {
                    if (MST_TCGP == "0314185087")
                    {
                        // This lookup has no null check, so such an invoice without
                        // TTKhac/TTin/DLieu throws before any request is sent.
                        string tdlte = xmlDoc.SelectSingleNode("//HDon//DLHDon//TTChung//TTKhac//TTin//DLieu", nsmgr).InnerText;
                        string url = "https://einvoice.invoice-service.example/";
                        string apiUrl = $"{url}" + "api/v1/invoice/invoice/view";
                        TraCuuTTinHDRequest requestData = new TraCuuTTinHDRequest { search_invoice_id = tdlte };
                        // Synchronous POST of a JSON body with search_invoice_id. Execute returns
                        // only when the reply or the failure is in, and nothing is rendered until
                        // then.
                        var client = new RestClient(apiUrl);
                        var request = new RestRequest("", Method.POST);
                        request.RequestFormat = DataFormat.Json;
                        request.AddHeader("Content-Type", "application/json");
                        request.AddJsonBody(requestData);
                        var response = client.Execute(request);
                        // IsSuccessful requires a completed response with a 2xx status. Any other
                        // outcome, including a network error, falls back to the local KHMSHDon
                        // mapping below.
                        if (response.IsSuccessful)
                        {
                            // A successful reply whose data is null is handled the same way as a
                            // failed call.
                            ApiResponse data = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse>(response.Content);
                            if (data.data == null)
                            {
                                if (PHBan.Equals("1"))
                                {
                                    XslCompiledTransform transform = new XslCompiledTransform();
                                    transform.Load(GTGT);
                                    transform.Transform(path, path1);
                                    WebBrowser = HtmlView;
                                }
                                else if (PHBan.Equals("2"))
                                {
                                    XslCompiledTransform transform = new XslCompiledTransform();
                                    transform.Load(BanHang);
                                    transform.Transform(path, path1);
                                    WebBrowser = HtmlView;
                                }
                                else if (PHBan.Equals("6"))
                                {
                                    XslCompiledTransform transform = new XslCompiledTransform();
                                    transform.Load(PXK);
                                    transform.Transform(path, path1);
                                    WebBrowser = HtmlView;
                                }
                            }
                            else
                            {
                                // The returned stylesheet text is saved to the Xslt folder and
                                // loaded back from there. A null xslt_content makes WriteAllText
                                // write an empty file, and Load then throws.
                                File.WriteAllText(XsltGarroTia, data.data.xslt_content);
                                int status = data.data.status;
                                // Status 1 renders with the returned stylesheet, and status 3
                                // marks the document first. For any other status the stylesheet is
                                // saved, but the view is not changed.
                                if (status == 1)
                                {
                                    XslCompiledTransform transform = new XslCompiledTransform();
                                    transform.Load(XsltGarroTia);
                                    transform.Transform(path, path1);
                                    WebBrowser = HtmlView;
                                }
                                else if (status == 3)
                                {
                                    // Reloads InvoiceTemp.xml, appends <HUY>DELETED</HUY> as the
                                    // last child of the first DLHDon/TTChung and saves it to the
                                    // same file. The mark therefore stays in the working copy that
                                    // later refreshes and signing read.
                                    string xmlToRead = File.ReadAllText(Xml);
                                    XmlDocument xml = new XmlDocument();
                                    xml.LoadXml(xmlToRead);
                                    XmlNode ParentNode = xml.SelectSingleNode("//DLHDon//TTChung");
                                    XmlNode InChildNode = xml.CreateNode(XmlNodeType.Element, "HUY", null);
                                    InChildNode.InnerText = "DELETED";
                                    ParentNode.AppendChild(InChildNode);
                                    xml.Save(path);
                                    XslCompiledTransform transform = new XslCompiledTransform();
                                    transform.Load(XsltGarroTia);
                                    transform.Transform(path, path1);
                                    WebBrowser = HtmlView;
                                }
                            }
                        }
                        else
                        {
                            // Replies that are not successful use the same KHMSHDon mapping as an
                            // invoice without MSTTCGP.
                            if (PHBan.Equals("1"))
                            {
                                XslCompiledTransform transform = new XslCompiledTransform();
                                transform.Load(GTGT);
                                transform.Transform(path, path1);
                                WebBrowser = HtmlView;
                            }
                            else if (PHBan.Equals("2"))
                            {
                                XslCompiledTransform transform = new XslCompiledTransform();
                                transform.Load(BanHang);
                                transform.Transform(path, path1);
                                WebBrowser = HtmlView;
                            }
                            else if (PHBan.Equals("6"))
                            {
                                XslCompiledTransform transform = new XslCompiledTransform();
                                transform.Load(PXK);
                                transform.Transform(path, path1);
                                WebBrowser = HtmlView;
                            }
                        }
                    }
                    else
                    {
                        if (PHBan.Equals("1"))
                        {
                            XslCompiledTransform transform = new XslCompiledTransform();
                            transform.Load(GTGT);
                            transform.Transform(path, path1);
                            WebBrowser = new Uri(Path.GetFullPath(path1)).AbsoluteUri;
                        }
                        else if (PHBan.Equals("2"))
                        {
                            XslCompiledTransform transform = new XslCompiledTransform();
                            transform.Load(BanHang);
                            transform.Transform(path, path1);
                            WebBrowser = new Uri(Path.GetFullPath(path1)).AbsoluteUri;
                        }
                        else if (PHBan.Equals("6"))
                        {
                            XslCompiledTransform transform = new XslCompiledTransform();
                            transform.Load(PXK);
                            transform.Transform(path, path1);
                            WebBrowser = new Uri(Path.GetFullPath(path1)).AbsoluteUri;
                        }
                    }
                }
                #endregion
            }
            else if (XML_Type == "TDiep")
            {
                #region
                // A TDiep starts with every action off and then turns validation back on. The HDon
                // child branch below turns signing and printing on again.
                ValidSigCommandEnabled = false;
                IsSignCommandEnabled = false;
                PrintFileCommandEnabled = false;
                PdfDowloadCommandEnabled = false;
                PdfDowloadsCommandEnabled = false;
                CheckHDTCTCommandEnabled = false;
                ValidSigCommandEnabled = true;
                // InvoiceTemp.xml is replaced with the contents of the first DLieu element, so
                // every transform in this branch renders the inner document rather than the
                // envelope. The first child of DLieu decides the inner type.
                XmlElement TDiep = xmlDoc.SelectSingleNode("//DLieu") as XmlElement;
                File.WriteAllText(path, TDiep.InnerXml);
                string nodeName = TDiep.ChildNodes[0].Name;
                if (nodeName.Equals("HDon"))
                {
                    ValidSigCommandEnabled = true;
                    IsSignCommandEnabled = true;
                    PrintFileCommandEnabled = true;
                    PdfDowloadCommandEnabled = false;
                    PdfDowloadsCommandEnabled = false;
                    CheckHDTCTCommandEnabled = false;
                    #region

                    // These // paths search the whole message document, not only DLieu. From here
                    // on, the MSTTCGP test, the service call and the fallbacks work as in the HDon
                    // branch above.
                    string PHBan = TDiep.SelectSingleNode("//HDon//DLHDon//TTChung//KHMSHDon", nsmgr).InnerText;
                    XmlNode mst = xmlDoc.SelectSingleNode("//HDon//DLHDon//TTChung//MSTTCGP", nsmgr);
                    string MST_TCGP = mst?.InnerText;
                    if (MST_TCGP == null)
                    {
                        if (PHBan.Equals("1"))
                        {
                            XslCompiledTransform transform = new XslCompiledTransform();
                            transform.Load(GTGT);
                            transform.Transform(path, path1);
                            WebBrowser = HtmlView;
                        }
                        else if (PHBan.Equals("2"))
                        {
                            XslCompiledTransform transform = new XslCompiledTransform();
                            transform.Load(BanHang);
                            transform.Transform(path, path1);
                            WebBrowser = HtmlView;
                        }
                        else if (PHBan.Equals("6"))
                        {
                            XslCompiledTransform transform = new XslCompiledTransform();
                            transform.Load(PXK);
                            transform.Transform(path, path1);
                            WebBrowser = HtmlView;
                        }
                    }
                    else
                    {
                        if (MST_TCGP == "0314185087")
                        {
                            string tdlte = xmlDoc.SelectSingleNode("//HDon//DLHDon//TTChung//TTKhac//TTin//DLieu", nsmgr).InnerText;
                            string url = "https://einvoice.invoice-service.example/";
                            string apiUrl = $"{url}" + "api/v1/invoice/invoice/view";
                            TraCuuTTinHDRequest requestData = new TraCuuTTinHDRequest { search_invoice_id = tdlte };
                            var client = new RestClient(apiUrl);
                            var request = new RestRequest("", Method.POST);
                            request.RequestFormat = DataFormat.Json;
                            request.AddHeader("Content-Type", "application/json");
                            request.AddJsonBody(requestData);
                            var response = client.Execute(request);
                            if (response.IsSuccessful)
                            {
                                ApiResponse data = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse>(response.Content);
                                if (data.data == null)
                                {
                                    if (PHBan.Equals("1"))
                                    {
                                        XslCompiledTransform transform = new XslCompiledTransform();
                                        transform.Load(GTGT);
                                        transform.Transform(path, path1);
                                        WebBrowser = HtmlView;
                                    }
                                    else if (PHBan.Equals("2"))
                                    {
                                        XslCompiledTransform transform = new XslCompiledTransform();
                                        transform.Load(BanHang);
                                        transform.Transform(path, path1);
                                        WebBrowser = HtmlView;
                                    }
                                    else if (PHBan.Equals("6"))
                                    {
                                        XslCompiledTransform transform = new XslCompiledTransform();
                                        transform.Load(PXK);
                                        transform.Transform(path, path1);
                                        WebBrowser = HtmlView;
                                    }
                                }
                                else
                                {
                                    File.WriteAllText(XsltGarroTia, data.data.xslt_content);
                                    int status = data.data.status;
                                    if (status == 1)
                                    {
                                        XslCompiledTransform transform = new XslCompiledTransform();
                                        transform.Load(XsltGarroTia);
                                        transform.Transform(path, path1);
                                        WebBrowser = HtmlView;
                                    }
                                    else if (status == 3)
                                    {
                                        string xmlToRead = File.ReadAllText(Xml);
                                        XmlDocument xml = new XmlDocument();
                                        xml.LoadXml(xmlToRead);
                                        XmlNode ParentNode = xml.SelectSingleNode("//DLHDon//TTChung");
                                        XmlNode InChildNode = xml.CreateNode(XmlNodeType.Element, "HUY", null);
                                        InChildNode.InnerText = "DELETED";
                                        ParentNode.AppendChild(InChildNode);
                                        xml.Save(path);
                                        XslCompiledTransform transform = new XslCompiledTransform();
                                        transform.Load(XsltGarroTia);
                                        transform.Transform(path, path1);
                                        WebBrowser = HtmlView;
                                    }
                                }
                            }
                            else
                            {
                                if (PHBan.Equals("1"))
                                {
                                    XslCompiledTransform transform = new XslCompiledTransform();
                                    transform.Load(GTGT);
                                    transform.Transform(path, path1);
                                    WebBrowser = HtmlView;
                                }
                                else if (PHBan.Equals("2"))
                                {
                                    XslCompiledTransform transform = new XslCompiledTransform();
                                    transform.Load(BanHang);
                                    transform.Transform(path, path1);
                                    WebBrowser = HtmlView;
                                }
                                else if (PHBan.Equals("6"))
                                {
                                    XslCompiledTransform transform = new XslCompiledTransform();
                                    transform.Load(PXK);
                                    transform.Transform(path, path1);
                                    WebBrowser = HtmlView;
                                }
                            }
                        }
                        else
                        {
                            if (PHBan.Equals("1"))
                            {
                                XslCompiledTransform transform = new XslCompiledTransform();
                                transform.Load(GTGT);
                                transform.Transform(path, path1);
                                WebBrowser = HtmlView;
                            }
                            else if (PHBan.Equals("2"))
                            {
                                XslCompiledTransform transform = new XslCompiledTransform();
                                transform.Load(BanHang);
                                transform.Transform(path, path1);
                                WebBrowser = HtmlView;
                            }
                            else if (PHBan.Equals("6"))
                            {
                                XslCompiledTransform transform = new XslCompiledTransform();
                                transform.Load(PXK);
                                transform.Transform(path, path1);
                                WebBrowser = HtmlView;
                            }
                        }
                    }
                    #endregion
                }
                else if (nodeName.Equals("CTu"))
                {
                    // A CTu inside DLieu is rendered with the CTu stylesheet. Only the validation
                    // flag set above is on.
                    XslCompiledTransform transform = new XslCompiledTransform();
                    transform.Load(CTu);
                    transform.Transform(path, path1);
                    WebBrowser = HtmlView;
                }
                else if (nodeName.Equals("TKhai"))
                {
                    // This path starts at a TDiep element, so it matches only when the message
                    // root is TDiep. MSo 01/ĐKTĐ-HĐĐT selects Mau01; every other code shows a
                    // notice, then the raw file.
                    string MaTraCuu = TDiep.SelectSingleNode("//TDiep//DLieu//TKhai//DLTKhai//TTChung//MSo", nsmgr).InnerText;
                    if (MaTraCuu.Equals("01/ĐKTĐ-HĐĐT"))
                    {
                        XslCompiledTransform transform = new XslCompiledTransform();
                        transform.Load(Mau01);
                        transform.Transform(path, path1);
                        WebBrowser = HtmlView;
                    }
                    else
                    {
                        string Thongbao = "Định dạng file chưa được Đon vị giải pháp GarroTia hỗ trợ \n";
                        Thongbao += "\n";
                        Thongbao += "GarroTia sẽ hỗ trợ view dưới dạng các node của xml";
                        string Caption = "GarroTia Online thông báo";
                        MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                        // The raw fallback shows InvoiceTemp.xml, which now holds the DLieu
                        // contents, not the full message.
                        WebBrowser = path;
                    }
                }
                else if (nodeName.Equals("TBao"))
                {
                    // Inside a message, MSo 04/SS-HĐĐT selects Mau04_TBCQT and 01/TB-HĐSS selects
                    // Mau04. Any other code gets the notice and the raw file.
                    string MaTraCuu = TDiep.SelectSingleNode("//TDiep//DLieu//TBao//DLTBao//MSo", nsmgr).InnerText;
                    if (MaTraCuu.Equals("04/SS-HĐĐT"))
                    {
                        XslCompiledTransform transform = new XslCompiledTransform();
                        transform.Load(Mau04_TBCQT);
                        transform.Transform(path, path1);
                        WebBrowser = HtmlView;
                    }
                    else if (MaTraCuu.Equals("01/TB-HĐSS"))
                    {
                        XslCompiledTransform transform = new XslCompiledTransform();
                        transform.Load(Mau04);
                        transform.Transform(path, path1);
                        WebBrowser = HtmlView;
                    }
                    else
                    {
                        string Thongbao = "Định dạng file chưa được Đon vị giải pháp GarroTia hỗ trợ \n";
                        Thongbao += "\n";
                        Thongbao += "GarroTia sẽ hỗ trợ view dưới dạng các node của xml";
                        string Caption = "GarroTia Online thông báo";
                        MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                        WebBrowser = path;
                    }
                }
                else
                {
                    // Any other inner type opens TTinNguoiYeuCauView modally and reads the details
                    // from its DataContext afterwards. Only a DongY of "OK" sends the request.
                    TTinNguoiYeuCauView win = new TTinNguoiYeuCauView();
                    win.ShowDialog();
                    TTinNguoiYeuCauModel PTien = win.DataContext as TTinNguoiYeuCauModel;
                    string dongY = PTien.DongY;
                    if (dongY == "OK")
                    {
                        string hoTen = PTien.HoTen;
                        string congTy = PTien.CongTy;
                        string mst = PTien.MST;
                        string soDienThoai = PTien.SoDienThoai;
                        string email = PTien.Email;
                        // The request attaches InvoiceTemp.xml as it is now, which here is the
                        // DLieu contents.
                        if (SenMailYeuCau(path, hoTen, congTy, mst, soDienThoai, email) == false)
                        {
                            string Thongbao = "Gửi yêu cầu Thất bại!!!";
                            string Caption = "GarroTia Online thông báo";
                            MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        else
                        {
                            MessageBox.Show("Gửi yêu cầu thành công!, Quý khách vui lòng chờ phản hồi của Đơn vị giải pháp GarroTia", "GarroTia Invoice thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    #region
                    // Removes the envelope's leading declaration or stylesheet nodes and writes
                    // the full message back over the DLieu contents, so the raw view shows the
                    // whole TDiep. When the root came first, nothing is rewritten and the file
                    // still holds the DLieu contents.
                    if (nodeName1.Equals("xml") || nodeName1.Equals("xml-stylesheet"))
                    {
                        xmlDoc.RemoveChild(xmlDoc.ChildNodes[0]);
                        string nodeName2 = xmlDoc.ChildNodes[0].Name;
                        if (nodeName2.Equals("xml") || nodeName2.Equals("xml-stylesheet"))
                        {
                            xmlDoc.RemoveChild(xmlDoc.ChildNodes[0]);
                            System.IO.File.WriteAllText(path, xmlDoc.InnerXml);
                            WebBrowser = path;

                        }
                        else
                        {
                            System.IO.File.WriteAllText(path, xmlDoc.InnerXml);
                            WebBrowser = path;

                        }
                    }
                    else
                    {
                        WebBrowser = path;

                    }
                    #endregion
                }
                #endregion
            }
            else if (XML_Type == "TKhai")
            {
                #region
                // TKhai and TBao roots disable every action, so they can only be viewed here.
                ValidSigCommandEnabled = false;
                IsSignCommandEnabled = false;
                PrintFileCommandEnabled = false;
                PdfDowloadCommandEnabled = false;
                PdfDowloadsCommandEnabled = false;
                CheckHDTCTCommandEnabled = false;
                // MSo 01/ĐKTĐ-HĐĐT selects Mau01. Any other code shows a notice and the raw temp
                // XML. A TKhai without MSo throws on InnerText.
                string MaTraCuu = xmlDoc.SelectSingleNode("//TKhai//DLTKhai//TTChung//MSo", nsmgr).InnerText;
                if (MaTraCuu.Equals("01/ĐKTĐ-HĐĐT"))
                {
                    XslCompiledTransform transform = new XslCompiledTransform();
                    transform.Load(Mau01);
                    transform.Transform(path, path1);
                    WebBrowser = HtmlView;
                }
                else
                {
                    string Thongbao = "Định dạng file chưa được Đon vị giải pháp GarroTia hỗ trợ \n";
                    Thongbao += "\n";
                    Thongbao += "GarroTia sẽ hỗ trợ view dưới dạng các node của xml";
                    string Caption = "GarroTia Online thông báo";
                    MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    WebBrowser = path;
                }
                #endregion
            }
            else if (XML_Type == "TBao")
            {
                #region
                ValidSigCommandEnabled = false;
                IsSignCommandEnabled = false;
                PrintFileCommandEnabled = false;
                PdfDowloadCommandEnabled = false;
                PdfDowloadsCommandEnabled = false;
                CheckHDTCTCommandEnabled = false;
                // At the root, 04/SS-HĐĐT selects Mau04_TBCQT and 01/TB-HĐSS selects Mau04, the
                // same pairing as inside a TDiep.
                string MaTraCuu = xmlDoc.SelectSingleNode("//TBao//DLTBao//MSo", nsmgr).InnerText;
                if (MaTraCuu.Equals("04/SS-HĐĐT"))
                {
                    XslCompiledTransform transform = new XslCompiledTransform();
                    transform.Load(Mau04_TBCQT);
                    transform.Transform(path, path1);
                    WebBrowser = HtmlView;
                }
                else if (MaTraCuu.Equals("01/TB-HĐSS"))
                {
                    XslCompiledTransform transform = new XslCompiledTransform();
                    transform.Load(Mau04);
                    transform.Transform(path, path1);
                    WebBrowser = HtmlView;
                }
                else
                {
                    string Thongbao = "Định dạng file chưa được Đon vị giải pháp GarroTia hỗ trợ \n";
                    Thongbao += "\n";
                    Thongbao += "GarroTia sẽ hỗ trợ view dưới dạng các node của xml";
                    string Caption = "GarroTia Online thông báo";
                    MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    WebBrowser = path;
                }
                #endregion
            }
            else if (XML_Type == "CTu")
            {
                #region
                // A CTu only turns validation on. The other flags keep the values the previous
                // document left.
                ValidSigCommandEnabled = true;
                XslCompiledTransform transform = new XslCompiledTransform();
                transform.Load(CTu);
                transform.Transform(path, path1);
                WebBrowser = HtmlView;
                #endregion
            }
            else if (XML_Type == "BBan")
            {
                #region 
                // A BBan enables validation, signing and printing. The BBan stylesheet is used
                // only for one fixed MSTTCGP value, and a missing MSTTCGP throws on InnerText.
                ValidSigCommandEnabled = true;
                IsSignCommandEnabled = true;
                PrintFileCommandEnabled = true;
                PdfDowloadCommandEnabled = false;
                PdfDowloadsCommandEnabled = false;
                CheckHDTCTCommandEnabled = false;
                string maSoThue = xmlDoc.SelectSingleNode("//BBan//DLBBan//TTChung//MSTTCGP", nsmgr).InnerText;
                if (maSoThue == "0314185087")
                {
                    XslCompiledTransform transform = new XslCompiledTransform();
                    transform.Load(BBan);
                    transform.Transform(path, path1);
                    WebBrowser = HtmlView;
                }
                else
                {
                    string Thongbao = "Định dạng file chưa được Đon vị giải pháp GarroTia hỗ trợ \n";
                    Thongbao += "\n";
                    Thongbao += "GarroTia sẽ hỗ trợ view dưới dạng các node của xml";
                    string Caption = "GarroTia Online thông báo";
                    MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    #region 
                    // Same stripping as in DoRefreshViewer: after the first RemoveChild the former
                    // second node is at index 0, so ChildNodes[0] is checked again before the
                    // rewritten file is shown raw.
                    if (nodeName1.Equals("xml") || nodeName1.Equals("xml-stylesheet"))
                    {
                        xmlDoc.RemoveChild(xmlDoc.ChildNodes[0]);
                        string nodeName2 = xmlDoc.ChildNodes[0].Name;
                        if (nodeName2.Equals("xml") || nodeName2.Equals("xml-stylesheet"))
                        {
                            xmlDoc.RemoveChild(xmlDoc.ChildNodes[0]);
                            System.IO.File.WriteAllText(path, xmlDoc.InnerXml);
                            WebBrowser = path;

                        }
                        else
                        {
                            System.IO.File.WriteAllText(path, xmlDoc.InnerXml);
                            WebBrowser = path;

                        }
                    }
                    else
                    {
                        WebBrowser = path;

                    }
                    #endregion
                }
                #endregion
            }
            else if (XML_Type == "KHTro")
            {
                // An unrecognized root goes to the external viewer when FindItaxViewerPath finds
                // one. The document is rewritten to InvoiceTemp.xml, the viewer is started with
                // that path, and Environment.Exit(0) then ends this whole process immediately.
                string itaxViewerPath;
                itaxViewerPath = FindItaxViewerPath();
                if (!string.IsNullOrEmpty(itaxViewerPath))
                {
                    System.IO.File.WriteAllText(path, xmlDoc.InnerXml);
                    // The quotes keep a base directory containing spaces together as one argument.
                    System.Diagnostics.Process.Start(itaxViewerPath, $"\"{path}\"");
                    Environment.Exit(0);
                }
                else
                {
                    // Without that viewer, the user is asked for contact details and may mail the
                    // document as a support request; either way the file is then shown raw.
                    TTinNguoiYeuCauView win = new TTinNguoiYeuCauView();
                    win.ShowDialog();
                    TTinNguoiYeuCauModel PTien = win.DataContext as TTinNguoiYeuCauModel;
                    string dongY = PTien.DongY;
                    if (dongY == "OK")
                    {
                        string hoTen = PTien.HoTen;
                        string congTy = PTien.CongTy;
                        string mst = PTien.MST;
                        string soDienThoai = PTien.SoDienThoai;
                        string email = PTien.Email;
                        if (SenMailYeuCau(path, hoTen, congTy, mst, soDienThoai, email) == false)
                        {
                            string Thongbao = "Gửi yêu cầu Thất bại!!!";
                            string Caption = "GarroTia Online thông báo";
                            MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        else
                        {
                            MessageBox.Show("Gửi yêu cầu thành công!, Quý khách vui lòng chờ phản hồi của Đơn vị giải pháp GarroTia", "GarroTia Invoice thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    #region
                    if (nodeName1.Equals("xml") || nodeName1.Equals("xml-stylesheet"))
                    {
                        xmlDoc.RemoveChild(xmlDoc.ChildNodes[0]);
                        string nodeName2 = xmlDoc.ChildNodes[0].Name;
                        if (nodeName2.Equals("xml") || nodeName2.Equals("xml-stylesheet"))
                        {
                            xmlDoc.RemoveChild(xmlDoc.ChildNodes[0]);
                            System.IO.File.WriteAllText(path, xmlDoc.InnerXml);
                            WebBrowser = path;

                        }
                        else
                        {
                            System.IO.File.WriteAllText(path, xmlDoc.InnerXml);
                            WebBrowser = path;

                        }
                    }
                    else
                    {
                        WebBrowser = path;
                    }
                    #endregion
                }
            }
        }
        /// <summary>
        /// Searches the 64-bit registry view first and the 32-bit view only when that finds
        /// nothing, so a 64-bit entry wins when both exist. Returns null when neither view has a
        /// usable entry.
        /// </summary>
        public static string FindItaxViewerPath()
        {
            string itaxViewerPath;
            itaxViewerPath = SearchUninstallKey(RegistryView.Registry64);
            if (!string.IsNullOrEmpty(itaxViewerPath))
                return itaxViewerPath;
            itaxViewerPath = SearchUninstallKey(RegistryView.Registry32);
            return itaxViewerPath;
        }
        /// <summary>
        /// Walks the HKLM Uninstall subkeys of the given view and returns the first existing
        /// executable path for an entry whose DisplayName contains the fixed name, ignoring case.
        /// InstallLocation is tried before the folder of UninstallString, and entries without
        /// either are skipped.
        /// </summary>
        private static string SearchUninstallKey(RegistryView view)
        {
            using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            {
                using (RegistryKey uninstallKey = localMachineKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
                {
                    if (uninstallKey == null)
                        return null;
                    foreach (string subkeyName in uninstallKey.GetSubKeyNames())
                    {
                        using (RegistryKey appKey = uninstallKey.OpenSubKey(subkeyName))
                        {
                            // appKey is null when a subkey cannot be opened, and the ?. calls turn
                            // that into no match.
                            string displayName = appKey?.GetValue("DisplayName") as string;
                            string installLocation = appKey?.GetValue("InstallLocation") as string;
                            if (!string.IsNullOrEmpty(displayName) && displayName.IndexOf("iTax Viewer", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                if (!string.IsNullOrEmpty(installLocation))
                                {
                                    string exePath = Path.Combine(installLocation, "iTaxViewer.exe");
                                    if (File.Exists(exePath))
                                        return exePath;
                                }
                                // appKey cannot be null here, because displayName was read from
                                // it.
                                string uninstallString = appKey.GetValue("UninstallString") as string;
                                if (!string.IsNullOrEmpty(uninstallString))
                                {
                                    string appDir = Path.GetDirectoryName(uninstallString.Trim('"'));
                                    string exePath = Path.Combine(appDir, "iTaxViewer.exe");
                                    if (File.Exists(exePath))
                                        return exePath;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        private bool SenMailYeuCau(string xmlFile, string hoTen, string congTy, string mst, string soDienThoai, string email)
        {
            string xmlFile2 = System.IO.File.ReadAllText(xmlFile);
            XmlDocument DLieu_XML = new XmlDocument();
            DLieu_XML.LoadXml(xmlFile2);
            // Parsing through XmlDocument rejects a malformed file before any mail is built.
            System.IO.File.WriteAllText(SpathFileXmlYC, DLieu_XML.InnerXml);
            string domain = System.IO.File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "/Template/send_yeucau.html", Encoding.UTF8);
            // string.Replace treats a null replacement as empty, so a null detail simply removes
            // its placeholder.
            domain = domain.Replace("@KHACH_HOTEN@", hoTen).Replace("@KHACH_COMPANY@", congTy).Replace("@KHACH_TAXCODE@", mst).Replace("@KHACH_DIENTHOAI@", soDienThoai).Replace("@KHACH_EMAIL@", email);
            string email_send = "info@invoice-service.example";
            string password = "<SMTP_PASSWORD>";
            string host = "mail.invoice-service.example";
            int port = 25;
            bool ssl = true;
            string to = "requests@invoice-service.example";
            string SpathFileXml = SpathFileXmlYC;
            try
            {
                // With EnableSsl on port 25, SmtpClient upgrades the connection with STARTTLS. The
                // callback installed just before Send decides whether the server certificate is
                // accepted.
                MailMessage mailobj = new MailMessage();
                mailobj.To.Add(to);
                mailobj.From = new MailAddress(email_send);
                mailobj.Subject = subject;
                mailobj.Body = domain;
                mailobj.IsBodyHtml = true;
                // The attachment is the copy at SpathFileXmlYC, not the working file.
                mailobj.Attachments.Add(new Attachment(SpathFileXml));
                SmtpClient SMTP = new SmtpClient();
                SMTP.Host = host;
                SMTP.Credentials = new NetworkCredential(email_send, password);
                SMTP.Port = port;
                SMTP.EnableSsl = ssl;
                NEVER_EAT_POISON_Disable_CertificateValidation();
                SMTP.Send(mailobj);
                return true;
            }
            catch (Exception ex)
            {
                // Failures are only written to the console; the caller sees false.
                Console.Write("Exception in sendEmail:" + ex.Message);
                return false;
            }

        }
        private bool SendMail()
        {
            string xmlFile2 = System.IO.File.ReadAllText(Spath + ".xml");
            XmlDocument xmlDoc1 = new XmlDocument();
            xmlDoc1.LoadXml(xmlFile2);
            XmlNamespaceManager nsmgr1 = new XmlNamespaceManager(xmlDoc1.NameTable);
            string MST1 = xmlDoc1.SelectSingleNode("//BBan//DLBBan//NBan//MST", nsmgr1).InnerText;
            string Ten1 = xmlDoc1.SelectSingleNode("//BBan//DLBBan//NBan//Ten", nsmgr1).InnerText;
            string DCHi1 = xmlDoc1.SelectSingleNode("//BBan//DLBBan//NBan//DChi", nsmgr1).InnerText;
            string Mail1 = xmlDoc1.SelectSingleNode("//BBan//DLBBan//NBan//DCTDTu", nsmgr1).InnerText;
            string LBanTr1 = xmlDoc1.SelectSingleNode("//BBan//TTChung//LoaiBBan", nsmgr1).InnerText;
            string TTinNMua = xmlDoc1.SelectSingleNode("//BBan//DLBBan/NMua/TTKhac/TTin/DLieu", nsmgr1).InnerText;
            if (LBanTr1 == "Huy")
            {
                subject = TTinNMua + " gửi lại Biên bản HỦY Hóa đơn đã ký đến quý khách hàng";
                TenBBan = "BIÊN BẢN HỦY HOÁ ĐƠN";
                TenBBanTiengAnh = "MINUTES OF INVOICE CANCELATION";
            }
            else if (LBanTr1 == "DieuChinh")
            {
                subject = TTinNMua + " gửi lại Biên bản ĐIỀU CHỈNH Hóa đơn đã ký đến quý khách hàng";
                TenBBan = "BIÊN BẢN ĐIỀU CHỈNH HÓA ĐƠN ĐIỆN TỬ";
                TenBBanTiengAnh = "MINUTES OF INVOICE ADJUSTMENT";
            }
            else if (LBanTr1 == "ThayThe")
            {
                subject = TTinNMua + " gửi lại Biên bản THAY THẾ Hóa đơn đã ký đến quý khách hàng";
                TenBBan = "BIÊN BẢN THAY THẾ HÓA ĐƠN ĐIỆN TỬ";
                TenBBanTiengAnh = "MINUTES OF INVOICE REPLACEMENT";
            }
            string domain = System.IO.File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "/Template/send_lai_bienban.html", Encoding.UTF8);
            domain = domain.Replace("@TENBIENBAN@", TenBBan).Replace("@TENBIENBANTIENGANH@", TenBBanTiengAnh).Replace("@TTinNMuaKy@", TTinNMua).Replace("@SELLER_COMPANY@", Ten1).Replace("@SELLER_TAXCODE@", MST1).Replace("@SELLER_DIACHI@", DCHi1);

            string folderPath = ZipPath;
            string[] files = Directory.GetFiles(folderPath, "*.*")
                        .Where(file => file.EndsWith(".xml"))
                        .ToArray();
            string email_send = "info@invoice-service.example";
            string password = "<SMTP_PASSWORD>";
            string host = "mail.invoice-service.example";
            int port = 25;
            bool ssl = true;
            string to = Mail1;
            try
            {
                MailMessage mailobj = new MailMessage();
                mailobj.To.Add(to);
                mailobj.From = new MailAddress(email_send);
                mailobj.Subject = subject;
                mailobj.Body = domain;
                mailobj.IsBodyHtml = true;
                foreach (string filePath in files)
                {
                    mailobj.Attachments.Add(new Attachment(filePath));
                }
                SmtpClient SMTP = new SmtpClient();
                SMTP.Host = host;
                SMTP.Credentials = new NetworkCredential(email_send, password);
                SMTP.Port = port;
                SMTP.EnableSsl = ssl;
                NEVER_EAT_POISON_Disable_CertificateValidation();
                SMTP.Send(mailobj);
                return true;
            }
            catch (Exception ex)
            {
                Console.Write("Exception in sendEmail:" + ex.Message);
                return false;
            }

        }
        /// <summary>
        /// Entry point of SignCommand. It rereads InvoiceTemp.xml, classifies it with its own
        /// table, and sends HDon to SignFileHDon and BBan to SignFileBBan. A TDiep is first
        /// unwrapped to its DLieu contents, because both signing flows read InvoiceTemp.xml. A TBao
        /// is rendered, not signed, and anything else gets a notice.
        /// </summary>
        public void SignFile()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "InvoiceTemp.xml";
            string path1 = AppDomain.CurrentDomain.BaseDirectory + "Invoicetemp.html";
            string path1pdf = AppDomain.CurrentDomain.BaseDirectory + "Invoicetemp.pdf";
            try
            {
                string TDiep = System.IO.File.ReadAllText(path);
                string fileName = Path.GetFileName(path);
                XmlDocument TDiep_XML = new XmlDocument();
                TDiep_XML.LoadXml(TDiep);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(TDiep_XML.NameTable);
                // After two leading nodes only HDon or BBan is accepted here, and a TBao is
                // recognized only as the first node. Unmatched cases leave XML_Type empty or
                // KoPhaiHDon and end in the notice.
                string nodeName1 = TDiep_XML.ChildNodes[0].Name;
                string XML_Type = "";
                if (nodeName1.Equals("xml") || nodeName1.Equals("xml-stylesheet"))
                {
                    string nodeName2 = TDiep_XML.ChildNodes[1].Name;
                    if (nodeName2.Equals("xml") || nodeName2.Equals("xml-stylesheet"))
                    {
                        string nodeName3 = TDiep_XML.ChildNodes[2].Name;
                        if (nodeName3.Equals("HDon"))
                        {
                            XML_Type = "HDon";
                        }
                        else if (nodeName3.Equals("BBan"))
                        {
                            XML_Type = "BBan";
                        }
                    }
                    else
                    {
                        if (nodeName2.Equals("HDon"))
                        {
                            XML_Type = "HDon";
                        }
                        else if (nodeName2.Equals("TDiep"))
                        {
                            XML_Type = "TDiep";
                        }
                        else if (nodeName2.Equals("BBan"))
                        {
                            XML_Type = "BBan";
                        }
                    }
                }
                else if (nodeName1.Equals("HDon"))
                {
                    XML_Type = "HDon";
                }
                else if (nodeName1.Equals("TDiep"))
                {
                    XML_Type = "TDiep";
                }
                else if (nodeName1.Equals("TBao"))
                {
                    XML_Type = "TBao";
                }
                else if (nodeName1.Equals("BBan"))
                {
                    XML_Type = "BBan";
                }
                else
                {
                    XML_Type = "KoPhaiHDon";
                }
                if (XML_Type == "HDon")
                {
                    SignFileHDon();
                }
                else if (XML_Type == "BBan")
                {
                    SignFileBBan();
                }
                else if (XML_Type == "TDiep")
                {
                    // Must be written before the signing call, which loads InvoiceTemp.xml through
                    // SpathXml.
                    XmlElement TDiepNew = TDiep_XML.SelectSingleNode("//DLieu") as XmlElement;
                    File.WriteAllText(path, TDiepNew.InnerXml);
                    string nodeName = TDiepNew.ChildNodes[0].Name;
                    if (nodeName.Equals("HDon"))
                    {
                        SignFileHDon();
                    }
                    else if (nodeName.Equals("BBan"))
                    {
                        SignFileBBan();
                    }
                    else if (nodeName.Equals("TBao"))
                    {
                        #region

                        // A TBao inside a message is rendered rather than signed, and no action
                        // flag changes in this path.
                        string MaTraCuu = TDiepNew.SelectSingleNode("//TDiep//DLieu//TBao//DLTBao//MSo", nsmgr).InnerText;
                        if (MaTraCuu.Equals("04/SS-HĐĐT"))
                        {
                            XslCompiledTransform transform = new XslCompiledTransform();
                            transform.Load(Mau04);
                            transform.Transform(path, path1);
                            WebBrowser = HtmlView;
                        }
                        else if (MaTraCuu.Equals("01/TB-HĐSS"))
                        {
                            XslCompiledTransform transform = new XslCompiledTransform();
                            transform.Load(Mau04_TBCQT);
                            transform.Transform(path, path1);
                            WebBrowser = HtmlView;
                        }
                        else
                        {
                            string Thongbao = "Định dạng file chưa được Đon vị giải pháp GarroTia hỗ trợ \n";
                            Thongbao += "\n";
                            Thongbao += "GarroTia sẽ hỗ trợ view dưới dạng các node của xml";
                            string Caption = "GarroTia Online thông báo";
                            MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                            WebBrowser = path;
                        }
                        #endregion
                    }
                }
                else if (XML_Type == "TBao")
                {
                    // A TBao at the root only turns validation on before rendering.
                    ValidSigCommandEnabled = true;
                    string MaTraCuu = TDiep_XML.SelectSingleNode("//TBao//DLTBao//MSo", nsmgr).InnerText;
                    if (MaTraCuu.Equals("04/SS-HĐĐT"))
                    {
                        XslCompiledTransform transform = new XslCompiledTransform();
                        transform.Load(Mau04);
                        transform.Transform(path, path1);
                        WebBrowser = HtmlView;
                    }
                    else if (MaTraCuu.Equals("01/TB-HĐSS"))
                    {
                        XslCompiledTransform transform = new XslCompiledTransform();
                        transform.Load(Mau04_TBCQT);
                        transform.Transform(path, path1);
                        WebBrowser = HtmlView;
                    }
                    else
                    {
                        string Thongbao = "Định dạng file chưa được Đon vị giải pháp GarroTia hỗ trợ \n";
                        Thongbao += "\n";
                        Thongbao += "GarroTia sẽ hỗ trợ view dưới dạng các node của xml";
                        string Caption = "GarroTia Online thông báo";
                        MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                        WebBrowser = path;
                    }
                }
                else
                {
                    string Thongbao = "File .xml Chưa được hỗ trợ để ký số";
                    MessageBox.Show(Thongbao, "GarroTia Invoice thông báo", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                // This catch covers reading, parsing and classification. SignFileHDon and
                // SignFileBBan catch their own exceptions, so their failures never reach this
                // message.
                MessageBox.Show("Đã có lỗi  khi đọc File", "GarroTia Invoice thông báo", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Lets the user pick a currently valid certificate from CurrentUser\MY and signs the BBan
        /// in InvoiceTemp.xml, but only when the private key is an RSACryptoServiceProvider on a
        /// hardware device. It adds the signer's CN under NMua, saves the copy to a dated FileDaKy
        /// folder, checks the certificate MST against the buyer MST, then signs, renders and mails.
        /// For other keys the loop ends without a message.
        /// </summary>
        public void SignFileBBan()
        {
            try
            {
                X509Store m_store = new X509Store("MY", StoreLocation.CurrentUser);
                // OpenExistingOnly opens the store without creating it.
                m_store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection m_storecoll = m_store.Certificates;
                // FindByTimeValid with validOnly false keeps certificates whose validity period
                // covers now, without checking their chains.
                X509Certificate2Collection collection1 = m_storecoll.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                // SingleSelection returns at most one certificate. An empty result means the
                // dialog was closed without a choice.
                X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(collection1, "Chọn chứng chỉ", "Vui lòng chọn một chứng chỉ hợp lệ từ danh sách bên dưới:", X509SelectionFlag.SingleSelection);
                if (scollection.Count == 0)
                {
                    return;
                }
                X509Certificate2Enumerator _enum = scollection.GetEnumerator();
                // The loop runs at most once. _x509 is set before any check, so it holds the
                // picked certificate even when signing is skipped.
                while (_enum.MoveNext())
                {
                    X509Certificate2 cert = _enum.Current;
                    _x509 = cert;
                    if (cert.HasPrivateKey)
                    {
                        // The pattern test fails for keys not exposed as RSACryptoServiceProvider,
                        // and HardwareDevice requires the key container to be on a hardware
                        // device. Either failure skips signing silently.
                        if (cert.PrivateKey is RSACryptoServiceProvider key)
                        {
                            if (key.CspKeyContainerInfo.HardwareDevice == true)
                            {
                                // Takes the text after "MST:" up to the next ", ". Example: the
                                // subject "CN=Seller, OID.x=MST:ABC, O=Org" gives subStr1
                                // "MST:ABC, O=Org", dauphy1 7 and valueMST "ABC". When MST: is the
                                // last part, the rest of the string is taken.
                                string strS = cert.SubjectName.Name;
                                string lk1 = "MST:";
                                int vt1 = strS.IndexOf(lk1);
                                if (vt1 >= 0)
                                {
                                    string subStr1 = strS.Substring(vt1);
                                    int dauphy1 = subStr1.IndexOf(", ");
                                    if (dauphy1 < 0)
                                    {
                                        valueMST = subStr1.Substring(4);
                                    }
                                    else if (dauphy1 == 0)
                                    {
                                        valueMST = subStr1.Substring(4);
                                    }
                                    else
                                    {
                                        valueMST = subStr1.Substring(4, dauphy1 - 4);
                                    }
                                }
                                // Same cut for "CN=", with a three-character prefix. Example:
                                // "CN=Seller, O=Org" gives dauphy 9 and valueCN "Seller".
                                string lk = "CN=";
                                int vt = strS.IndexOf(lk);
                                if (vt >= 0)
                                {
                                    string subStr = strS.Substring(vt);
                                    int dauphy = subStr.IndexOf(", ");
                                    if (dauphy < 0)
                                    {
                                        valueCN = subStr.Substring(3);
                                    }
                                    else if (dauphy == 0)
                                    {
                                        valueCN = subStr.Substring(3);
                                    }
                                    else
                                    {
                                        valueCN = subStr.Substring(3, dauphy - 3);
                                    }
                                }
                                // The document goes through TemptBBan.xml and two parses. The
                                // second XmlDocument is the one that receives TTKhac and is saved
                                // as the output.
                                string temppath = AppDomain.CurrentDomain.BaseDirectory + "TemptBBan.xml";
                                string SpathXmlSigned = File.ReadAllText(SpathXml);
                                XmlDocument DLieu_XML = new XmlDocument();
                                DLieu_XML.LoadXml(SpathXmlSigned);
                                XmlNamespaceManager nsmgr = new XmlNamespaceManager(DLieu_XML.NameTable);
                                System.IO.File.WriteAllText(temppath, DLieu_XML.InnerXml);
                                string SpathXmlUnsignedTemp = File.ReadAllText(temppath);
                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.LoadXml(SpathXmlUnsignedTemp);
                                XmlNamespaceManager nsmgr1 = new XmlNamespaceManager(xmlDoc.NameTable);
                                XmlNode loaiBB = xmlDoc.SelectSingleNode("//BBan//TTChung//LoaiBBan", nsmgr1);
                                // Each header value is trimmed, and a missing node gives an empty
                                // string. Empty values still go into the path; a missing SHDon
                                // yields "So__" in the folder name.
                                string LoaiBB = loaiBB != null ? loaiBB.InnerText.Trim() : "";
                                XmlNode nodeMua = xmlDoc.SelectSingleNode("//BBan//DLBBan//NMua//MST", nsmgr1);
                                string MSTMua = nodeMua != null ? nodeMua.InnerText.Trim() : "";
                                XmlNode shdon = xmlDoc.SelectSingleNode("//BBan//TTChung//TTHDon//SHDon", nsmgr1);
                                string SHDon = shdon != null ? shdon.InnerText.Trim() : "";
                                XmlNode khmshdon = xmlDoc.SelectSingleNode("//BBan//TTChung//TTHDon//KHMSHDon", nsmgr1);
                                string KHMSHDon = khmshdon != null ? khmshdon.InnerText.Trim() : "";
                                XmlNode khhdon = xmlDoc.SelectSingleNode("//BBan//TTChung//TTHDon//KHHDon", nsmgr1);
                                string KHHDon = khhdon != null ? khhdon.InnerText.Trim() : "";
                                // Adds NMua/TTKhac/TTin/DLieu holding the certificate CN.
                                // SendMailFileBBanXmlDaKy later reads this element for the mail
                                // subject, so it must be in the file saved below. A BBan without
                                // NMua throws into the catch at the end.
                                XmlNode NMua = xmlDoc.SelectSingleNode("//BBan//DLBBan//NMua");
                                XmlElement TTKhac = xmlDoc.CreateElement("TTKhac");
                                XmlElement TTin = xmlDoc.CreateElement("TTin");
                                XmlElement DLieu = xmlDoc.CreateElement("DLieu");
                                DLieu.InnerText = valueCN;
                                TTin.AppendChild(DLieu);
                                TTKhac.AppendChild(TTin);
                                NMua.AppendChild(TTKhac);
                                // Only the three LoaiBB values assign output paths. Any other
                                // value leaves ZipPath and Spath as they were, and the save below
                                // then goes to the previous Spath.
                                if (LoaiBB == "Huy")
                                {
                                    // The folder is FileDaKy/<buyer
                                    // MST>/BBanHDSaiSot/BBan_Huy_HDon_So_<SHDon>_<KHMSHDon><KHHDon>_<dd-MM-yyyy>,
                                    // checked to stay under FileDaKy, and the file base adds
                                    // _Signed inside it. Signing the same record twice on one day
                                    // reuses both names and overwrites the file.
                                    ZipPath = KiemTraDuongDanLuu(Ipath + @"//FileDaKy//" + MSTMua + @"//BBanHDSaiSot//BBan_Huy_HDon_So_" + SHDon + "_" + KHMSHDon + KHHDon + "_" + DateTime.Now.ToString("dd-MM-yyyy"));
                                    System.IO.Directory.CreateDirectory(ZipPath);
                                    Spath = KiemTraDuongDanLuu(ZipPath + @"/BBan_Huy_HDon_So_" + SHDon + "_" + KHMSHDon + KHHDon + "_" + DateTime.Now.ToString("dd-MM-yyyy") + "_Signed");
                                }
                                else if (LoaiBB == "DieuChinh")
                                {
                                    ZipPath = KiemTraDuongDanLuu(Ipath + @"//FileDaKy//" + MSTMua + @"//BBanHDSaiSot//BBan_DieuChinh_HDon_So_" + SHDon + "_" + KHMSHDon + KHHDon + "_" + DateTime.Now.ToString("dd-MM-yyyy"));
                                    System.IO.Directory.CreateDirectory(ZipPath);
                                    Spath = KiemTraDuongDanLuu(ZipPath + @"/BBan_DieuChinh_HDon_So_" + SHDon + "_" + KHMSHDon + KHHDon + "_" + DateTime.Now.ToString("dd-MM-yyyy") + "_Signed");
                                }
                                else if (LoaiBB == "ThayThe")
                                {
                                    ZipPath = KiemTraDuongDanLuu(Ipath + @"//FileDaKy//" + MSTMua + @"//BBanHDSaiSot//BBan_ThayThe_HDon_So_" + SHDon + "_" + KHMSHDon + KHHDon + "_" + DateTime.Now.ToString("dd-MM-yyyy"));
                                    System.IO.Directory.CreateDirectory(ZipPath);
                                    Spath = KiemTraDuongDanLuu(ZipPath + @"/BBan_ThayThe_HDon_So_" + SHDon + "_" + KHMSHDon + KHHDon + "_" + DateTime.Now.ToString("dd-MM-yyyy") + "_Signed");
                                }
                                // The unsigned copy is saved before the MST comparison, so a
                                // mismatch or an empty buyer MST still leaves it in the folder.
                                xmlDoc.Save(Spath + ".xml");
                                if (!string.IsNullOrEmpty(MSTMua))
                                {
                                    // Signing proceeds only when the MST cut from the certificate
                                    // equals the trimmed buyer MST, compared ordinally and
                                    // case-sensitively.
                                    if (valueMST == MSTMua)
                                    {
                                        if (SignBBanXML() == false)
                                        {
                                            MessageBox.Show("Ký thất bại, vui lòng thử lại!!!", "GarroTia Invoice thông báo", MessageBoxButton.OK, MessageBoxImage.Hand);
                                        }
                                        else
                                        {
                                            // Signing success and mail failure are reported
                                            // separately; the signed file stays in the folder
                                            // either way.
                                            if (SendMailFileBBanXmlDaKy() == false)
                                            {
                                                string Thongbao = "Ký Biên bản thành công!!!\n";
                                                Thongbao += "\n";
                                                Thongbao += "Gửi mail cho Bên mua thất bại";
                                                string Caption = "GarroTia Online thông báo";
                                                MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                                            }
                                            else
                                            {
                                                MessageBox.Show("Ký và gửi mail Biên bản thành công!!!!!!", "GarroTia Invoice thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        string Thongbao = "Mã số thuế của Chứng thư số không khớp với MST của tài khoản, vui lòng chọn lại chứng thư số đúng!!!";
                                        string Caption = "GarroTia Invoice thông báo";
                                        MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                                        return;
                                    }
                                }
                                else
                                {
                                    string Thongbao = "Mã số thuế của bên Mua đang để trống, vui lòng kiểm tra lại!!!";
                                    string Caption = "GarroTia Invoice thông báo";
                                    MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                                    return;
                                }
                            }
                        }
                    }
                }
                m_store.Close();
            }
            catch (Exception ex)
            {
                // Every exception in this flow, including a path rejected by KiemTraDuongDanLuu or
                // a missing node, shows this same token message.
                string Thongbao = "Chưa cắm token, window đang nhớ Cert token, vui lòng kiểm tra lại!!!";
                string Caption = "GarroTia Invoice thông báo";
                MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private bool SignBBanXML()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(Spath + ".xml");
                string signerBBan = SignXmlBBan(xmlDoc, _x509);
                if (signerBBan == null)
                {
                    return false;
                }
                else
                {
                    string path = AppDomain.CurrentDomain.BaseDirectory + "InvoiceTemp.xml";
                    string pathHtml = AppDomain.CurrentDomain.BaseDirectory + "Invoicetemp.html";
                    // SignXmlBBan added the signature to xmlDoc itself, so saving xmlDoc writes
                    // the signed document; the returned string serves only as a success check.
                    xmlDoc.Save(Spath + ".xml");
                    string ssig = File.ReadAllText(Spath + ".xml");
                    XmlDocument xmlDoc1 = new XmlDocument();
                    xmlDoc1.LoadXml(ssig);
                    XmlNamespaceManager nsmgr1 = new XmlNamespaceManager(xmlDoc1.NameTable);
                    File.WriteAllText(path, xmlDoc1.InnerXml);
                    XslCompiledTransform transform = new XslCompiledTransform();
                    transform.Load(BBan);
                    transform.Transform(Spath + ".xml", pathHtml);
                    WebBrowser = new Uri(Path.GetFullPath(pathHtml)).AbsoluteUri;
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Creates an enveloped XML-DSig signature with Id "Signature" over the element whose Id is
        /// "SigningData", plus a second reference to an Object "SigningTime" holding
        /// SignatureProperties/SignatureProperty/SigningTime. The signature is appended under
        /// DSCKS/NMua of the root element, so the document must contain both that element and an
        /// Id="SigningData". Returns the document's OuterXml, or null on any exception.
        /// </summary>
        public string SignXmlBBan(XmlDocument Document, X509Certificate2 cert)
        {
            try
            {
                SignedXml signedXml = new SignedXml(Document);
                signedXml.SigningKey = cert.PrivateKey;
                signedXml.Signature.Id = "Signature";
                Reference reference = new Reference { Uri = "#SigningData" };
                // The enveloped transform excludes the Signature element from the digest, so the
                // signature can sit inside the data it signs.
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                XmlElement signatureProperties = Document.CreateElement("SignatureProperties", SignedXml.XmlDsigNamespaceUrl);
                DataObject dataObject = new DataObject();
                dataObject.Id = "SigningTime";
                dataObject.Data = signatureProperties.SelectNodes(".");
                signedXml.AddObject(dataObject);
                Reference referenceProperties = new Reference();
                referenceProperties.Uri = "#SigningTime";
                signedXml.AddReference(referenceProperties);
                XmlElement signatureProperty = Document.CreateElement("SignatureProperty", SignedXml.XmlDsigNamespaceUrl);
                // Target points at the signature's own Id, which ties the signing time to this
                // signature.
                signatureProperty.SetAttribute("Target", "#" + signedXml.Signature.Id);
                signatureProperties.AppendChild(signatureProperty);
                XmlElement signingTime = Document.CreateElement("SigningTime", SignedXml.XmlDsigNamespaceUrl);
                // Local wall-clock time without an offset, from DateTimeToCanonicalRepresentation.
                signingTime.InnerText = DateTimeToCanonicalRepresentation();
                signatureProperty.AppendChild(signingTime);
                // ComputeSignature runs twice. The second run, after KeyInfo is attached, produces
                // the SignatureValue that GetXml returns.
                signedXml.ComputeSignature();
                KeyInfo keyInfo = new KeyInfo();
                // KeyInfo carries the certificate and its subject name as X509Data.
                KeyInfoX509Data keyInfoX509Data = new KeyInfoX509Data(cert);
                keyInfoX509Data.AddSubjectName(cert.Subject);
                RSACryptoServiceProvider publicKeyProvider = (RSACryptoServiceProvider)cert.PublicKey.Key;
                RSAKeyValue publicKeyValue = new RSAKeyValue(publicKeyProvider);
                keyInfo.AddClause(keyInfoX509Data);
                signedXml.KeyInfo = keyInfo;
                signedXml.ComputeSignature();
                XmlElement xmlDigitalSignature = signedXml.GetXml();
                // The relative path DSCKS/NMua is evaluated from the root element. If it is
                // missing, SelectSingleNode gives null, AppendChild throws, and the method returns
                // null.
                Document.DocumentElement.SelectSingleNode("DSCKS/NMua").AppendChild(Document.ImportNode(xmlDigitalSignature, true));
            }
            catch (Exception ex)
            {
                return null;
            }
            return Document.OuterXml;
        }
        /// <summary>
        /// Same flow as SignFileBBan, applied to invoices, with three differences. There is no
        /// hardware-key check, the CN is parsed but not written into the document, and after
        /// signing the user enters the recipient address in frmSendMail_KyFile before the mail is
        /// sent.
        /// </summary>
        public void SignFileHDon()
        {
            try
            {
                X509Store m_store = new X509Store("MY", StoreLocation.CurrentUser);
                m_store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection m_storecoll = m_store.Certificates;
                X509Certificate2Collection collection1 = m_storecoll.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(collection1, "Chọn chứng chỉ", "Vui lòng chọn một chứng chỉ hợp lệ từ danh sách bên dưới:", X509SelectionFlag.SingleSelection);
                if (scollection.Count == 0)
                {
                    return;
                }
                X509Certificate2Enumerator _enum = scollection.GetEnumerator();
                while (_enum.MoveNext())
                {
                    X509Certificate2 cert = _enum.Current;
                    _x509 = cert;
                    string strS = cert.SubjectName.Name;
                    string lk1 = "MST:";
                    int vt1 = strS.IndexOf(lk1);
                    if (vt1 >= 0)
                    {
                        string subStr1 = strS.Substring(vt1);
                        int dauphy1 = subStr1.IndexOf(", ");
                        if (dauphy1 < 0)
                        {
                            valueMST = subStr1.Substring(4);
                        }
                        else if (dauphy1 == 0)
                        {
                            valueMST = subStr1.Substring(4);
                        }
                        else
                        {
                            valueMST = subStr1.Substring(4, dauphy1 - 4);
                        }
                    }
                    string lk = "CN=";
                    int vt = strS.IndexOf(lk);
                    if (vt >= 0)
                    {
                        string subStr = strS.Substring(vt);
                        int dauphy = subStr.IndexOf(", ");
                        if (dauphy < 0)
                        {
                            valueCN = subStr.Substring(3);
                        }
                        else if (dauphy == 0)
                        {
                            valueCN = subStr.Substring(3);
                        }
                        else
                        {
                            valueCN = subStr.Substring(3, dauphy - 3);
                        }
                    }
                    string temppath = AppDomain.CurrentDomain.BaseDirectory + "TemptBBan.xml";
                    string SpathXmlSigned = File.ReadAllText(SpathXml);
                    XmlDocument DLieu_XML = new XmlDocument();
                    DLieu_XML.LoadXml(SpathXmlSigned);
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(DLieu_XML.NameTable);
                    System.IO.File.WriteAllText(temppath, DLieu_XML.InnerXml);
                    string SpathXmlUnsignedTemp = File.ReadAllText(temppath);
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(SpathXmlUnsignedTemp);
                    XmlNamespaceManager nsmgr1 = new XmlNamespaceManager(xmlDoc.NameTable);
                    // Buyer MST from NDHDon/NMua/MST. An empty value blocks signing further down.
                    XmlNode nodeMua = xmlDoc.SelectSingleNode("//HDon//DLHDon//NDHDon//NMua//MST", nsmgr1);
                    string MSTMua = nodeMua != null ? nodeMua.InnerText.Trim() : "";
                    XmlNode nodehdon = xmlDoc.SelectSingleNode("//HDon//DLHDon//TTChung//SHDon", nsmgr1);
                    string SHDon = nodehdon != null ? nodehdon.InnerText.Trim() : "";
                    XmlNode khmshdon = xmlDoc.SelectSingleNode("//HDon//DLHDon//TTChung//KHMSHDon", nsmgr1);
                    string KHMSHDon = khmshdon != null ? khmshdon.InnerText.Trim() : "";
                    XmlNode khhdon = xmlDoc.SelectSingleNode("//HDon//DLHDon//TTChung//KHHDon", nsmgr1);
                    string KHHDon = khhdon != null ? khhdon.InnerText.Trim() : "";
                    // The folder is FileDaKy/<buyer
                    // MST>/HDonSigned/<SHDon>_<KHMSHDon><KHHDon>_<dd-MM-yyyy>, and the file inside
                    // it is HDon_So_…_Signed; both are checked against FileDaKy. Example: SHDon
                    // 15, KHMSHDon 1 and KHHDon XYZ give a folder named 15_1XYZ_ followed by the
                    // day's date.
                    ZipPath = KiemTraDuongDanLuu(Ipath + @"//FileDaKy//" + MSTMua + @"//HDonSigned//" + SHDon + "_" + KHMSHDon + KHHDon + "_" + DateTime.Now.ToString("dd-MM-yyyy"));
                    System.IO.Directory.CreateDirectory(ZipPath);
                    Spath = KiemTraDuongDanLuu(ZipPath + @"/HDon_So_" + SHDon + "_" + KHMSHDon + KHHDon + "_" + DateTime.Now.ToString("dd-MM-yyyy") + "_Signed");
                    xmlDoc.Save(Spath + ".xml");
                    if (!string.IsNullOrEmpty(MSTMua))
                    {
                        if (valueMST == MSTMua)
                        {
                            if (SignHDonXML() == false)
                            {
                                MessageBox.Show("Ký thất bại, vui lòng thử lại!!!", "GarroTia Invoice thông báo", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                            else
                            {
                                // Mail is sent only when the dialog leaves DlieuEmail as "OK".
                                // Otherwise the signed file stays in the folder and no message is
                                // shown.
                                frmSendMail_KyFile win = new frmSendMail_KyFile();
                                win.ShowDialog();
                                EmailSendMailKyFileViewModel Ptien = win.DataContext as EmailSendMailKyFileViewModel;
                                string dataemail = Ptien.DlieuEmail;
                                if (dataemail == "OK")
                                {
                                    string mailgui = Ptien.Email;
                                    if (SendMailFileHDonXmlDaKy(mailgui) == false)
                                    {
                                        string Thongbao = "Ký Hóa đơn thành công!!!\n";
                                        Thongbao += "\n";
                                        Thongbao += "Gửi mail Hóa đơn đã ký cho Bên bán thất bại";
                                        string Caption = "GarroTia Online thông báo";
                                        MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                                    }
                                    else
                                    {
                                        MessageBox.Show("Ký và gửi mail Hóa đơn thành công!!!!!!", "GarroTia Invoice thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                }
                            }
                        }
                        else
                        {
                            string Thongbao = "Mã số thuế của Chứng thư số không khớp với MST của tài khoản, vui lòng chọn lại chứng thư số đúng!!!";
                            string Caption = "GarroTia Invoice thông báo";
                            MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                    }
                    else
                    {
                        string Thongbao = "Mã số thuế của bên Mua đang để trống, vui lòng kiểm tra lại!!!";
                        string Caption = "GarroTia Invoice thông báo";
                        MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                m_store.Close();
            }
            catch (Exception ex)
            {
                string Thongbao = "Chưa cắm token, window đang nhớ Cert token, vui lòng kiểm tra lại!!!";
                string Caption = "GarroTia Invoice thông báo";
                MessageBox.Show(Thongbao, Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Same as SignBBanXML, except that it renders with GTGT whatever the invoice's KHMSHDon
        /// is.
        /// </summary>
        private bool SignHDonXML()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(Spath + ".xml");
                string signerBBan = SignXmlHDon(xmlDoc, _x509);
                if (signerBBan == null)
                {
                    return false;
                }
                else
                {
                    string path = AppDomain.CurrentDomain.BaseDirectory + "InvoiceTemp.xml";
                    string pathHtml = AppDomain.CurrentDomain.BaseDirectory + "Invoicetemp.html";
                    xmlDoc.Save(Spath + ".xml");
                    string ssig = File.ReadAllText(Spath + ".xml");
                    XmlDocument xmlDoc1 = new XmlDocument();
                    xmlDoc1.LoadXml(ssig);
                    XmlNamespaceManager nsmgr1 = new XmlNamespaceManager(xmlDoc1.NameTable);
                    File.WriteAllText(path, xmlDoc1.InnerXml);
                    XslCompiledTransform transform = new XslCompiledTransform();
                    transform.Load(GTGT);
                    transform.Transform(Spath + ".xml", pathHtml);
                    WebBrowser = new Uri(Path.GetFullPath(pathHtml)).AbsoluteUri;
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Builds the same signature as SignXmlBBan, with the same Ids and references, and also
        /// places it under DSCKS/NMua.
        /// </summary>
        public string SignXmlHDon(XmlDocument Document, X509Certificate2 cert)
        {
            try
            {
                SignedXml signedXml = new SignedXml(Document);
                signedXml.SigningKey = cert.PrivateKey;
                signedXml.Signature.Id = "Signature";
                Reference reference = new Reference { Uri = "#SigningData" };
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                XmlElement signatureProperties = Document.CreateElement("SignatureProperties", SignedXml.XmlDsigNamespaceUrl);
                DataObject dataObject = new DataObject();
                dataObject.Id = "SigningTime";
                dataObject.Data = signatureProperties.SelectNodes(".");
                signedXml.AddObject(dataObject);
                Reference referenceProperties = new Reference();
                referenceProperties.Uri = "#SigningTime";
                signedXml.AddReference(referenceProperties);
                XmlElement signatureProperty = Document.CreateElement("SignatureProperty", SignedXml.XmlDsigNamespaceUrl);
                signatureProperty.SetAttribute("Target", "#" + signedXml.Signature.Id);
                signatureProperties.AppendChild(signatureProperty);
                XmlElement signingTime = Document.CreateElement("SigningTime", SignedXml.XmlDsigNamespaceUrl);
                signingTime.InnerText = DateTimeToCanonicalRepresentation();
                signatureProperty.AppendChild(signingTime);
                signedXml.ComputeSignature();
                KeyInfo keyInfo = new KeyInfo();
                KeyInfoX509Data keyInfoX509Data = new KeyInfoX509Data(cert);
                keyInfoX509Data.AddSubjectName(cert.Subject);
                RSACryptoServiceProvider publicKeyProvider = (RSACryptoServiceProvider)cert.PublicKey.Key;
                RSAKeyValue publicKeyValue = new RSAKeyValue(publicKeyProvider);
                keyInfo.AddClause(keyInfoX509Data);
                signedXml.KeyInfo = keyInfo;
                signedXml.ComputeSignature();
                XmlElement xmlDigitalSignature = signedXml.GetXml();
                Document.DocumentElement.SelectSingleNode("DSCKS/NMua").AppendChild(Document.ImportNode(xmlDigitalSignature, true));
            }
            catch (Exception ex)
            {
                return null;
            }
            return Document.OuterXml;
        }
        /// <summary>
        /// Resolves the candidate to a full path and throws UnauthorizedAccessException unless it
        /// lies under Ipath\FileDaKy, compared case-insensitively. On success it returns the
        /// argument as given, not the normalized form. The trailing separator on the root stops a
        /// sibling such as FileDaKy2 from passing the prefix test. Example: a buyer MST of ..\..\x
        /// resolves outside the base directory and throws.
        /// </summary>
        private string KiemTraDuongDanLuu(string duongDan)
        {
            string thuMucGoc = Path.GetFullPath(Path.Combine(Ipath, "FileDaKy")).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string duongDanDayDu = Path.GetFullPath(duongDan);
            if (!duongDanDayDu.StartsWith(thuMucGoc, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Đường dẫn lưu file nằm ngoài thư mục FileDaKy");
            }
            return duongDan;
        }
        /// <summary>
        /// Formats the current local time as yyyy-MM-ddTHH:mm:ss, zero-padded, with no fraction or
        /// offset. Example: 9:05:03 in the morning ends in T09:05:03. Building it from integer
        /// parts keeps culture date separators out of the result.
        /// </summary>
        private static string DateTimeToCanonicalRepresentation()
        {
            DateTime now = DateTime.Now.ToLocalTime();
            return now.Year.ToString("0000") + "-"
                    + now.Month.ToString("00") + "-"
                    + now.Day.ToString("00") + "T"
                    + now.Hour.ToString("00") + ":"
                    + now.Minute.ToString("00") + ":"
                    + now.Second.ToString("00");
        }
        /// <summary>
        /// Mails the signed BBan to the seller's DCTDTu address. It reads the seller fields and
        /// LoaiBB from Spath.xml, sets the subject and titles by LoaiBB, fills
        /// send_lai_bienban.html and attaches the .xml files in ZipPath. The node lookups are
        /// outside the try, so a missing node throws into SignFileBBan's catch instead of returning
        /// false.
        /// </summary>
        private bool SendMailFileBBanXmlDaKy()
        {
            string xmlFile2 = System.IO.File.ReadAllText(Spath + ".xml");
            XmlDocument xmlDoc1 = new XmlDocument();
            xmlDoc1.LoadXml(xmlFile2);
            XmlNamespaceManager nsmgr1 = new XmlNamespaceManager(xmlDoc1.NameTable);
            string MST1 = xmlDoc1.SelectSingleNode("//BBan//DLBBan//NBan//MST", nsmgr1).InnerText;
            string Ten1 = xmlDoc1.SelectSingleNode("//BBan//DLBBan//NBan//Ten", nsmgr1).InnerText;
            string DCHi1 = xmlDoc1.SelectSingleNode("//BBan//DLBBan//NBan//DChi", nsmgr1).InnerText;
            string Mail1 = xmlDoc1.SelectSingleNode("//BBan//DLBBan//NBan//DCTDTu", nsmgr1).InnerText;
            string LBanTr1 = xmlDoc1.SelectSingleNode("//BBan//TTChung//LoaiBBan", nsmgr1).InnerText;
            // SignFileBBan added this element with the certificate CN, so the subject names the
            // signer.
            string TTinNMua = xmlDoc1.SelectSingleNode("//BBan//DLBBan/NMua/TTKhac/TTin/DLieu", nsmgr1).InnerText;
            // For a LoaiBB other than these three values, subject and titles keep their previous
            // contents.
            if (LBanTr1 == "Huy")
            {
                subject = TTinNMua + " gửi lại Biên bản HỦY Hóa đơn đã ký đến quý khách hàng";
                TenBBan = "BIÊN BẢN HỦY HOÁ ĐƠN";
                TenBBanTiengAnh = "MINUTES OF INVOICE CANCELATION";
            }
            else if (LBanTr1 == "DieuChinh")
            {
                subject = TTinNMua + " gửi lại Biên bản ĐIỀU CHỈNH Hóa đơn đã ký đến quý khách hàng";
                TenBBan = "BIÊN BẢN ĐIỀU CHỈNH HÓA ĐƠN ĐIỆN TỬ";
                TenBBanTiengAnh = "MINUTES OF INVOICE ADJUSTMENT";
            }
            else if (LBanTr1 == "ThayThe")
            {
                subject = TTinNMua + " gửi lại Biên bản THAY THẾ Hóa đơn đã ký đến quý khách hàng";
                TenBBan = "BIÊN BẢN THAY THẾ HÓA ĐƠN ĐIỆN TỬ";
                TenBBanTiengAnh = "MINUTES OF INVOICE REPLACEMENT";
            }
            string domain = System.IO.File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "/Template/send_lai_bienban.html", Encoding.UTF8);
            domain = domain.Replace("@TENBIENBAN@", TenBBan).Replace("@TENBIENBANTIENGANH@", TenBBanTiengAnh).Replace("@TTinNMuaKy@",TTinNMua).Replace("@SELLER_COMPANY@", Ten1).Replace("@SELLER_TAXCODE@", MST1).Replace("@SELLER_DIACHI@", DCHi1);

            string folderPath = ZipPath;
            // GetFiles with "*.*" returns every file directly in the folder, without subfolders,
            // and the filter keeps names ending in .xml.
            string[] files = Directory.GetFiles(folderPath, "*.*")
                        .Where(file => file.EndsWith(".xml"))
                        .ToArray();
            string email_send = "info@invoice-service.example";
            string password = "<SMTP_PASSWORD>";
            string host = "mail.invoice-service.example";
            int port = 25;
            bool ssl = true;
            string to = Mail1;
            try
            {
                MailMessage mailobj = new MailMessage();
                mailobj.To.Add(to);
                mailobj.From = new MailAddress(email_send);
                mailobj.Subject = subject;
                mailobj.Body = domain;
                mailobj.IsBodyHtml = true;
                foreach (string filePath in files)
                {
                    mailobj.Attachments.Add(new Attachment(filePath));
                }
                SmtpClient SMTP = new SmtpClient();
                SMTP.Host = host;
                SMTP.Credentials = new NetworkCredential(email_send, password);
                SMTP.Port = port;
                SMTP.EnableSsl = ssl;
                NEVER_EAT_POISON_Disable_CertificateValidation();
                SMTP.Send(mailobj);
                return true;
            }
            catch (Exception ex)
            {
                Console.Write("Exception in sendEmail:" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Mails the signed invoice to the address typed in the dialog. It reads header, total and
        /// party fields from Spath.xml, formats the total, fills send_signed.html and attaches the
        /// folder's .xml files. Every listed node, including MCCQT, must exist, because they are
        /// read without null checks before the try.
        /// </summary>
        private bool SendMailFileHDonXmlDaKy(string mailgui)
        {
            string xmlFile2 = System.IO.File.ReadAllText(Spath + ".xml");
            XmlDocument xmlDoc1 = new XmlDocument();
            xmlDoc1.LoadXml(xmlFile2);
            XmlNamespaceManager nsmgr1 = new XmlNamespaceManager(xmlDoc1.NameTable);
            // MST1 holds KHMSHDon, not a tax code, and decides the total's format below.
            string MST1 = xmlDoc1.SelectSingleNode("//HDon//DLHDon//TTChung//KHMSHDon", nsmgr1).InnerText;
            string HfHDon = xmlDoc1.SelectSingleNode("//HDon//DLHDon//TTChung//KHHDon", nsmgr1).InnerText;
            string So = xmlDoc1.SelectSingleNode("//HDon//DLHDon//TTChung//SHDon", nsmgr1).InnerText;
            string Nlap = xmlDoc1.SelectSingleNode("//HDon//DLHDon//TTChung//NLap", nsmgr1).InnerText;
            string Macqt = xmlDoc1.SelectSingleNode("//HDon//MCCQT", nsmgr1).InnerText;
            string tgtien = xmlDoc1.SelectSingleNode("//HDon//DLHDon//NDHDon//TToan//TgTTTBSo", nsmgr1).InnerText;
            decimal tien;
            tien = 0;
            // TryParse uses the current culture and sets tien to 0 on failure, so a malformed
            // total is shown as zero.
            decimal.TryParse(tgtien, out tien);
            string MST = xmlDoc1.SelectSingleNode("//HDon//DLHDon//NDHDon//NBan//MST", nsmgr1).InnerText;
            string Ten = xmlDoc1.SelectSingleNode("//HDon//DLHDon//NDHDon//NBan//Ten", nsmgr1).InnerText;
            string DChi = xmlDoc1.SelectSingleNode("//HDon//DLHDon//NDHDon//NBan//DChi", nsmgr1).InnerText;
            string Mail = xmlDoc1.SelectSingleNode("//HDon//DLHDon//NDHDon//NBan//DCTDTu", nsmgr1).InnerText;
            string MSTM = xmlDoc1.SelectSingleNode("//HDon//DLHDon//NDHDon//NMua//MST", nsmgr1).InnerText;
            string TenM = xmlDoc1.SelectSingleNode("//HDon//DLHDon//NDHDon//NMua//Ten", nsmgr1).InnerText;
            string DChiM = xmlDoc1.SelectSingleNode("//HDon//DLHDon//NDHDon//NMua//DChi", nsmgr1).InnerText;
            string DctDuM = xmlDoc1.SelectSingleNode("//HDon//DLHDon//NDHDon//NMua//DCTDTu", nsmgr1).InnerText;
            string DVTT = xmlDoc1.SelectSingleNode("//HDon//DLHDon//TTChung//DVTTe", nsmgr1).InnerText;
            string toal = "";
            // For KHMSHDon 1 or 2, VND totals get no decimals and other currencies two, with the
            // culture's grouping. Example: 1234567.4 in VND gives "1,234,567 VND" under a
            // comma-grouping culture. Any other KHMSHDon leaves the total empty.
            if (MST1 == "1")
            {
                if (DVTT != "VND")
                {
                    toal = tien.ToString("N2")+" "+ DVTT;
                }
                else
                {
                    toal = tien.ToString("N0") + " " + DVTT;
                }
            }
            else if (MST1 == "2")
            {
                if (DVTT != "VND")
                {
                    toal = tien.ToString("N2") + " " + DVTT;
                }
                else
                {
                    toal = tien.ToString("N0") + " " + DVTT;
                }
            }
            subject = "Gửi lại Hóa đơn Bên mua đã ký đến quý khách hàng";
            TenBBan = "HÓA ĐƠN ĐIỆN TỬ";
            TenBBanTiengAnh = "(VAT INVOICE)";
            string domain = System.IO.File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "/Template/send_signed.html",Encoding.UTF8);
            domain = domain.Replace("@SELLER_COMPANY@", TenM).Replace("@BUYER_NAME@", Ten).Replace("@BUYER_COMPANY@", TenM).Replace("@BUYER_TAXCODE@", MSTM).Replace("@BUYER_DIACHI@", DChiM).Replace("@EINVOICE_MaCQT@", Macqt).Replace("@EINVOICE_MS@", MST1).Replace("@EINVOICE_KH@", HfHDon).Replace("@EINVOICE_SO@", So).Replace("@EINVOICE_NGAY@", Nlap).Replace("@EINVOICE_TONGTIEN@", toal);

            string folderPath = ZipPath;
            string[] files = Directory.GetFiles(folderPath, "*.*")
                        .Where(file => file.EndsWith(".xml"))
                        .ToArray();
            string email_send = "info@invoice-service.example";
            string password = "<SMTP_PASSWORD>";
            string host = "mail.invoice-service.example";
            int port = 25;
            bool ssl = true;
            string to = mailgui;
            try
            {
                MailMessage mailobj = new MailMessage();
                mailobj.To.Add(to);
                mailobj.From = new MailAddress(email_send);
                mailobj.Subject = subject;
                mailobj.Body = domain;
                mailobj.IsBodyHtml = true;
                foreach (string filePath in files)
                {
                    mailobj.Attachments.Add(new Attachment(filePath));
                }
                SmtpClient SMTP = new SmtpClient();
                SMTP.Host = host;
                SMTP.Credentials = new NetworkCredential(email_send, password);
                SMTP.Port = port;
                SMTP.EnableSsl = ssl;
                NEVER_EAT_POISON_Disable_CertificateValidation();
                SMTP.Send(mailobj);
                return true;
            }
            catch (Exception ex)
            {
                Console.Write("Exception in sendEmail:" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Installs a process-wide ServicePointManager callback that accepts a server certificate
        /// only when SslPolicyErrors is None. It stays in place after the mail is sent and applies
        /// to every later TLS handshake made through ServicePointManager in this process.
        /// </summary>
        private static void NEVER_EAT_POISON_Disable_CertificateValidation()
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
              delegate (object s, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
              { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
        }
        /// <summary>
        /// Shows the given element on one fixed page inside a DocumentViewer, in a modal 800 by 600
        /// window, with no scaling or pagination. The element becomes a child of the FixedPage, so
        /// an element that already has a parent makes Children.Add throw.
        /// </summary>
        public void ShowPrintPreview(Visual visual)
        {
            if (visual == null) throw new ArgumentNullException("visual", "Visual cannot be null.");
            UIElement uiElement = visual as UIElement;
            if (uiElement == null) throw new ArgumentException("Visual must be a UIElement.", "visual");
            DocumentViewer viewer = new DocumentViewer();
            FixedDocument document = new FixedDocument();
            PageContent pageContent = new PageContent();
            FixedPage fixedPage = new FixedPage();
            fixedPage.Children.Add(uiElement);
            ((System.Windows.Markup.IAddChild)pageContent).AddChild(fixedPage);
            document.Pages.Add(pageContent);
            viewer.Document = document;
            Window previewWindow = new Window
            {
                Title = "Print Preview",
                Content = viewer,
                Width = 800,
                Height = 600
            };
            previewWindow.ShowDialog();
        }
        /// <summary>
        /// Deletes InvoiceTemp.xml, Invoicetemp.html, Invoicetemp.pdf and five Signature_*.cer
        /// files from the base directory. File.Delete ignores missing files, so a first start
        /// without them also passes.
        /// </summary>
        public void Init()
        {

            string path = AppDomain.CurrentDomain.BaseDirectory + "InvoiceTemp.xml";
            string path1 = AppDomain.CurrentDomain.BaseDirectory + "Invoicetemp.html";
            string path1pdf = AppDomain.CurrentDomain.BaseDirectory + "Invoicetemp.pdf";
            File.Delete(path);
            File.Delete(path1);
            File.Delete(path1pdf);
            string path2 = AppDomain.CurrentDomain.BaseDirectory + "Signature_NBan.cer";
            string path3 = AppDomain.CurrentDomain.BaseDirectory + "Signature_NMua.cer";
            string path4 = AppDomain.CurrentDomain.BaseDirectory + "Signature_TCT.cer";
            string path5 = AppDomain.CurrentDomain.BaseDirectory + "Signature_NNT.cer";
            string path6 = AppDomain.CurrentDomain.BaseDirectory + "Signature_TChuc.cer";
            File.Delete(path2);
            File.Delete(path3);
            File.Delete(path4);
            File.Delete(path5);
            File.Delete(path6);

        }
        #endregion
    }
}
