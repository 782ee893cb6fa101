/*
 * A rounded tile that shows a large value over a title. Both labels bind to a private view model,
 * and the public properties only forward to it, so setting Title, Value or FontFamily updates the
 * labels through the bindings. The default background is semi-transparent black; a subclass can
 * pass another color through the protected constructor.
 */
using System.Globalization;
using DorraTra.ViewModels;
using Xamarin.Forms;

namespace DorraTra.Views
{
    public class OverviewViewTile : ContentView
    {
        private readonly OverviewViewTileViewModel vm = new OverviewViewTileViewModel();
        private readonly Label valueLabel;

        public OverviewViewTile() : this(Color.FromHex("#7F000000"))
        {
        }

        protected OverviewViewTile(Color backgroundColor)
        {
            valueLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.CenterAndExpand, FontSize = 40 };
            valueLabel.SetBinding(Label.TextProperty, new Binding(nameof(vm.ValueToDisplay), source: vm));
            valueLabel.SetBinding(Label.FontFamilyProperty, new Binding(nameof(vm.FontFamily), source: vm));
            // The value's color binds to IconColor, while the title's color binds to TextColor.
            valueLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(vm.IconColor), source: vm));

            var titleLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(vm.Header), source: vm));
            titleLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(vm.TextColor), source: vm));

            Content = new Frame
            {
                BackgroundColor = backgroundColor,
                CornerRadius = 20,
                Content = new StackLayout { Children = { valueLabel, titleLabel } }
            };
        }

        public string Title
        {
            get => vm.Header;
            set => vm.Header = value;
        }

        public string Value
        {
            get => vm.ValueToDisplay;
            set => vm.ValueToDisplay = value;
        }

        public string FontFamily
        {
            get => vm.FontFamily;
            set => vm.FontFamily = value;
        }

        public string FontSize
        {
            get => vm.FontSize;
            set
            {
                vm.FontSize = value;
                // Font size is not bound, so it is parsed here with the invariant culture. For
                // example, "40.5" gives 40.5 on any device. Text that is not a number throws after
                // the view model already holds it.
                valueLabel.FontSize = double.Parse(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
