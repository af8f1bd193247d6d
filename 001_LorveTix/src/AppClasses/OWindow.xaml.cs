/*
 * Top-level window that hosts a single OPage in its frame and sizes itself so the page's size and
 * size limits apply to the area inside the window chrome. The constructor links the page back to
 * the window so OPage.Close can close it, navigates to the page and sizes the window once; from
 * then on MainFrame_SizeChanged keeps the page matching the frame.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GARREVEL;

namespace LorveTix.AppClasses
{
    /// <summary>
    /// Interaction logic for OWindow.xaml
    /// </summary>
    public partial class OWindow : Window
    {

        OPage v_CurrentPage;

        double TitleHeight;
        double VerticalBorderWidth;

        public OWindow(OPage page)
        {
            InitializeComponent();
            // Window chrome height is the caption plus the top and bottom resize borders, and
            // chrome width is the left and right borders, taken from the current system settings.
            TitleHeight = SystemParameters.WindowCaptionHeight + SystemParameters.ResizeFrameHorizontalBorderHeight * 2;
            VerticalBorderWidth = SystemParameters.ResizeFrameVerticalBorderWidth * 2;
            v_CurrentPage = page;
            v_CurrentPage.v_ParentWindow = this;
            //Force window sizing 
            MainFrame.Navigate(v_CurrentPage);
            SetPageSize();
            Title = v_CurrentPage.Title;
        }

        private void Window_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            
        }

        private void MainFrame_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            // Whenever the frame resizes, the page is given the frame's new size so it fills it
            // exactly.
            v_CurrentPage.Width = e.NewSize.Width;
            v_CurrentPage.Height = e.NewSize.Height;
        }

        private void SetPageSize()
        {
            // The outer size is the page size plus chrome plus 8 pixels; with a 600-pixel page, a
            // 23-pixel caption and 4-pixel borders the height is 600 + 23 + 8 + 8 = 639.
            Height = v_CurrentPage.Height + TitleHeight + 8;
            Width = v_CurrentPage.Width + VerticalBorderWidth + 8;

            // Minimum limits add only the chrome, while the maximum limits below also add the
            // extra 8 pixels; limits of zero or less are not applied.
            if(v_CurrentPage.MinHeight > 0)
            {
                MinHeight = v_CurrentPage.MinHeight + TitleHeight;
            }
            if (v_CurrentPage.MinWidth > 0)
                MinWidth = v_CurrentPage.MinWidth + VerticalBorderWidth;


            if (v_CurrentPage.MaxHeight > 0)
            {
                MaxHeight = v_CurrentPage.MaxHeight + TitleHeight+8;
            }
            if (v_CurrentPage.MaxWidth > 0)
                MaxWidth = v_CurrentPage.MaxWidth + VerticalBorderWidth+8;


        }
    }
}
