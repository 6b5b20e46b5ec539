/*
 * Code-behind for a window that, once loaded, waits for its WebView2 control to initialize, then
 * lets a left-button double-click drag the window and Escape close it. Only after that does it
 * attach a fresh TTinNguoiYeuCauModel as DataContext, so bindings stay inactive until WebView2 is
 * ready.
 */
using DorraTro.ViewModel;
using Microsoft.Web.WebView2.Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorraTro.View
{
    /// <summary>
    /// Interaction logic for TTinNguoiYeuCauView.xaml
    /// </summary>
    public partial class TTinNguoiYeuCauView : Window
    {
        public TTinNguoiYeuCauView()
        {
            InitializeComponent();
        }
        private async void TTinNguoiYeuCauView_Loaded(object sender, EventArgs e)
        {

            await webView.EnsureCoreWebView2Async();
            MouseDoubleClick += (s, args) => { if (args.LeftButton == System.Windows.Input.MouseButtonState.Pressed) DragMove(); };
            KeyDown += (s, args) =>
            {
                if (args.Key == System.Windows.Input.Key.Escape) Close();
            };
            DataContext = new TTinNguoiYeuCauModel();
        }
    }
}
