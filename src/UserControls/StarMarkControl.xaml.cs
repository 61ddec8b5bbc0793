/*
 * Five star buttons share Star_Click, which takes the star's number from its name, stores it in
 * Marked and fills that many stars.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorviDor.UserControls
{
    /// <summary>
    /// 星级评分控件
    /// </summary>
    public partial class StarMarkControl : UserControl
    {
        /// <summary>
        /// 选中的星数，0为未选
        /// </summary>
        public int Marked { get; private set; }

        public StarMarkControl()
        {
            InitializeComponent();
        }

        private void Star_Click(object sender, RoutedEventArgs e)
        {
            // The number is the digits after the first four characters: "star3" gives 3, so stars
            // 1–3 show ★ and 4–5 show ☆.
            Marked = int.Parse(((Button)sender).Name.Substring(4));
            Button[] stars = { star1, star2, star3, star4, star5 };
            for (int i = 0; i < stars.Length; i++)
                stars[i].Content = i < Marked ? "★" : "☆";
        }
    }
}
