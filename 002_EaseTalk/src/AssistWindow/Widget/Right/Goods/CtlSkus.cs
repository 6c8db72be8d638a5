/*
 * Shows SKU items as rows of the gridMain grid, with properties name, outer id and formatted price
 * in columns 0 to 2, while row 0 is kept for the header. UpdateSkus runs the steps in order:
 * clearcontent drops earlier rows and cells, setrows adds one 18-pixel row per item, and addskus
 * places item i in row i+1. A click on any cell moves the shared highlight element recSelectBack
 * to that row.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using ErenLib.Extensions;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    public partial class CtlSkus : UserControl
    {
        public CtlSkus()
        {
            InitializeComponent();

        }

        public void UpdateSkus(List<SkuItem> l)
        {
            // On this path the earlier rows are left in the grid; they are only cleared by the
            // next non-empty update.
            if (l.xIsNullOrEmpty())
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            Visibility = Visibility.Visible;
            clearcontent();
            // With 3 items the grid ends up with row definitions 0 to 3, so every row index that
            // addskus uses exists.
            setrows(l.Count);
            addskus(l.ToArray());
        }

        void addskus(SkuItem[] l)
        {
            for (int i = 0; i < l.Length; i++)
            {
                var sku = l[i];

                var name = new TextBlock()
                {
                    Padding = new Thickness(6, 3, 3, 3),
                    Text = sku.PropertiesName
                };
                // The +1 skips header row 0, so the first SKU goes to row 1.
                Grid.SetRow(name, i + 1);
                name.MouseDown += rowmousedown;
                gridMain.Children.Add(name);

                var ouid = new TextBlock()
                {
                    Padding = new Thickness(6, 3, 3, 3),
                    Text = sku.OuterId
                };
                Grid.SetRow(ouid, i + 1);
                Grid.SetColumn(ouid, 1);
                ouid.MouseDown += rowmousedown;
                gridMain.Children.Add(ouid);

                var price = new TextBlock()
                {
                    Padding = new Thickness(6, 3, 3, 3),
                    Text = GoodsInfoBasic.GetPriceString(sku.PriceStr)
                };
                Grid.SetRow(price, i + 1);
                Grid.SetColumn(price, 2);
                price.MouseDown += rowmousedown;
                gridMain.Children.Add(price);
            }
        }

        void rowmousedown(object sender, MouseButtonEventArgs e)
        {
            var uie = sender as UIElement;
            if (uie != null)
            {
                var row = Grid.GetRow(uie);
                // A click that reports row 0 leaves the highlight where it is.
                if (row > 0)
                {
                    Grid.SetRow(recSelectBack, row);
                }
            }
        }

        void setrows(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var r = new RowDefinition();
                r.Height = new GridLength(18);
                gridMain.RowDefinitions.Add(r);
            }
        }

        void clearcontent()
        {
            if (gridMain.RowDefinitions.Count > 1)
            {
                // Keeps the first definition and removes the rest; with 4 definitions,
                // RemoveRange(1, 3) leaves only row 0.
                gridMain.RowDefinitions.RemoveRange(1, gridMain.RowDefinitions.Count - 1);
            }

            // The elements are collected first, because removing from Children while enumerating
            // it would break the foreach.
            List<UIElement> items = new List<UIElement>();
            foreach (var item in gridMain.Children)
            {
                var uie = item as UIElement;
                // recSelectBack is kept so it can be reused, and it is parked in row 0 below.
                if (Grid.GetRow(uie) > 0 && uie != recSelectBack)
                    items.Add(uie);
            }
            foreach (var uie in items)
            {
                gridMain.Children.Remove(uie);
            }
            Grid.SetRow(recSelectBack, 0);
        }
    }
}
