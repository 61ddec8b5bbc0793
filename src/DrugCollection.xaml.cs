/*
 * Shows the favourite drugs by binding straight to the static collection, so additions and
 * removals made elsewhere appear at once; a tap opens the drug through BaseItem's shared handler.
 */
using System.Windows.Controls;
using DorviDor.ListClass;

namespace DorviDor
{
    /// <summary>
    /// 收藏药品列表
    /// </summary>
    public partial class DrugCollection : BasePage
    {
        public DrugCollection()
        {
            InitializeComponent();
            listBox.ItemsSource = DrugCollectionList.Collection;
        }

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BaseItem.listBox_SelectionChanged(sender, e);
        }
    }
}
