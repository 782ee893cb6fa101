/*
 * Builds in code the list cell for one open manifest: a framed grid showing document number,
 * customer, ship-to, address, an optional note, creation date and user, with an edit button and a
 * warning icon for rejected manifests. Small static helpers produce the repeated caption,
 * separator and value labels, so every detail row shares fonts and colours. Bindings resolve
 * against the manifest each cell shows, except the edit command, which binds to the page's own
 * binding context found by name. Converters are looked up in the page resources first, then in the
 * application's.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    public partial class OpenManifestsPage : ContentPage
    {
        /// <summary>
        /// Font file and family used by every icon button; the escaped characters passed to
        /// CreateIconButton are drawn in this font.
        /// </summary>
        private const string AwesomeSolidFont = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid";

        /// <summary>
        /// Creates a new set of controls on every call, so each list row gets its own views and
        /// bindings.
        /// </summary>
        private ViewCell CreateManifestCell()
        {
            var grid = new Grid();
            // Column 0 (star, the default width) holds the text rows, column 1 is a 10-unit gap
            // and column 2 a 50-unit strip for the icon buttons.
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            for (int row = 0; row < 7; row++)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var documentNoLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 0),
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            documentNoLabel.SetBinding(Label.TextProperty, "DocumentNo");
            grid.Children.Add(documentNoLabel, 0, 0);

            var customerLabel = new Label
            {
                Margin = new Thickness(5, 0, 0, 0),
                TextColor = Color.Red,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            customerLabel.SetBinding(Label.TextProperty, "CustomerName");
            grid.Children.Add(customerLabel, 0, 1);

            // Each detail line is a caption, a " - " separator and a value placed in the three
            // columns of a detail grid.
            var shipToGrid = CreateDetailGrid();
            shipToGrid.Children.Add(CreateCaptionLabel("ShipToCode", false), 0, 0);
            shipToGrid.Children.Add(CreateSeparatorLabel(), 1, 0);
            shipToGrid.Children.Add(CreateValueLabel("ShipToCode"), 2, 0);
            grid.Children.Add(shipToGrid, 0, 2);

            var addressGrid = CreateDetailGrid();
            // The caption does not wrap, so a long address wraps only inside the star value
            // column.
            addressGrid.Children.Add(CreateCaptionLabel("Address", true), 0, 0);
            addressGrid.Children.Add(CreateSeparatorLabel(), 1, 0);
            addressGrid.Children.Add(CreateValueLabel("ShipToAddress"), 2, 0);
            grid.Children.Add(addressGrid, 0, 3);

            // Looked up once per cell and reused for all four note visibility bindings.
            var stringToIsVisible = FindConverter("StringToIsVisibleConverter");
            var noteGrid = CreateDetailGrid();
            // The note row and each of its three labels are hidden when ManifestNote is null or
            // blank, so no caption shows without a note.
            noteGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ManifestNote", converter: stringToIsVisible));
            var noteCaption = CreateCaptionLabel("Note", true);
            noteCaption.SetBinding(VisualElement.IsVisibleProperty, new Binding("ManifestNote", converter: stringToIsVisible));
            noteGrid.Children.Add(noteCaption, 0, 0);
            var noteSeparator = CreateSeparatorLabel();
            noteSeparator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ManifestNote", converter: stringToIsVisible));
            noteGrid.Children.Add(noteSeparator, 1, 0);
            var noteValue = CreateValueLabel("ManifestNote");
            noteValue.SetBinding(VisualElement.IsVisibleProperty, new Binding("ManifestNote", converter: stringToIsVisible));
            noteGrid.Children.Add(noteValue, 2, 0);
            grid.Children.Add(noteGrid, 0, 4);

            var createdStack = new StackLayout
            {
                Margin = new Thickness(5, 0, 0, 0),
                Orientation = StackOrientation.Horizontal
            };
            createdStack.Children.Add(CreateCaptionLabel("DateCreated", false));
            createdStack.Children.Add(CreateSeparatorLabel());
            var createdValue = CreateSmallLabel();
            // The date text goes through the DateTimeToDateStringConverter resource, which
            // FindConverter must find in page or application resources.
            createdValue.SetBinding(Label.TextProperty, new Binding("CreatedDateTime", converter: FindConverter("DateTimeToDateStringConverter")));
            createdStack.Children.Add(createdValue);
            grid.Children.Add(createdStack, 0, 5);

            var userGrid = CreateDetailGrid();
            userGrid.Children.Add(CreateCaptionLabel("Username", true), 0, 0);
            userGrid.Children.Add(CreateSeparatorLabel(), 1, 0);
            var userValue = CreateValueLabel("CreatedUsername");
            // Shown in upper case whatever case the stored name has.
            userValue.TextTransform = TextTransform.Uppercase;
            userGrid.Children.Add(userValue, 2, 0);
            grid.Children.Add(userGrid, 0, 6);
            // Spans all three columns of the cell grid, so this row reaches into the gap and the
            // button strip.
            Grid.SetColumnSpan(userGrid, 3);

            // The edit button sits in the button column across all seven rows and is centred
            // vertically.
            var editButton = CreateIconButton("\uF044", Color.Yellow);
            editButton.VerticalOptions = LayoutOptions.Center;
            // Inside a cell the binding context is the manifest, so the command is read from the
            // BindingContext of the element named OpenManifests; the "." parameter passes the
            // manifest itself to the command.
            editButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditManifestCommand", source: this.FindByName<Element>("OpenManifests")));
            editButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            grid.Children.Add(editButton, 2, 0);
            Grid.SetRowSpan(editButton, 7);

            // The warning icon starts hidden and the trigger shows it only while ManifestStatus
            // equals "Rejected"; it shares the button column but spans just rows 0 and 1, aligned
            // to their top.
            var rejectedButton = CreateIconButton("\uF071", Color.Red);
            rejectedButton.VerticalOptions = LayoutOptions.StartAndExpand;
            rejectedButton.IsVisible = false;
            var rejectedTrigger = new MultiTrigger(typeof(Button));
            rejectedTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("ManifestStatus"), Value = "Rejected" });
            rejectedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            rejectedButton.Triggers.Add(rejectedTrigger);
            grid.Children.Add(rejectedButton, 2, 0);
            Grid.SetRowSpan(rejectedButton, 2);

            // Rounded, shadowed frame with a top margin of 5 that sets each cell apart in the
            // list.
            var frame = new Frame
            {
                HasShadow = true,
                CornerRadius = 20,
                BackgroundColor = Color.FromHex("#7F000000"),
                Margin = new Thickness(0, 5, 0, 0),
                Content = grid
            };

            return new ViewCell { View = frame };
        }

        /// <summary>
        /// Auto, Auto, Star: caption and separator take their natural width and the value gets the
        /// remaining width, wrapping there.
        /// </summary>
        private static Grid CreateDetailGrid()
        {
            var grid = new Grid { Margin = new Thickness(5, 0, 0, 0) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            return grid;
        }

        /// <summary>
        /// Base for every detail label, white in the small named size; the other label helpers
        /// build on it.
        /// </summary>
        private static Label CreateSmallLabel()
        {
            return new Label
            {
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
        }

        /// <summary>
        /// The caption text is a translation binding for the key, not literal text; noWrap keeps
        /// the caption on one line.
        /// </summary>
        private static Label CreateCaptionLabel(string translationKey, bool noWrap)
        {
            var label = CreateSmallLabel();
            label.FontAttributes = FontAttributes.Bold;
            label.SetBinding(Label.TextProperty, new TranslateExtension { Text = translationKey }.ProvideValue(null));
            if (noWrap)
                label.LineBreakMode = LineBreakMode.NoWrap;
            return label;
        }

        private static Label CreateSeparatorLabel()
        {
            var label = CreateSmallLabel();
            label.Text = " - ";
            return label;
        }

        /// <summary>
        /// Binds Text to the given path on the manifest the cell shows.
        /// </summary>
        private static Label CreateValueLabel(string path)
        {
            var label = CreateSmallLabel();
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// The transparent background leaves only the coloured glyph visible, drawn in the
        /// AwesomeSolidFont family.
        /// </summary>
        private static Button CreateIconButton(string icon, Color textColor)
        {
            return new Button
            {
                Text = icon,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                Background = new SolidColorBrush(Color.Transparent),
                TextColor = textColor,
                FontFamily = AwesomeSolidFont
            };
        }

        /// <summary>
        /// Page resources win over application resources for the same key; a key missing from both,
        /// or a value that is not a converter, throws.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (IValueConverter)value;
            return (IValueConverter)Application.Current.Resources[key];
        }
    }
}
