/*
 * Builds, in code, the visual cell for one pickup manifest in a list: a framed grid of bound
 * labels with a button that runs a page-level pickup command for that manifest. LoadDataTemplate
 * assembles the cell from small static factories for labels, horizontal stacks and three-column
 * caption grids. Caption text comes from translation bindings, and value text from bindings on the
 * item's properties. Converters and the command source are found at build time through the
 * ancestors array, so it must be filled before a cell is built.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    public partial class PickupManifestsPage : ContentPage
    {
        private sealed partial class ManifestTemplate
        {
            /// <summary>
            /// Elements searched in array order by FindResource and FindReference; when null,
            /// resources fall back to the application and references resolve to null.
            /// </summary>
            internal object[] ancestors;

            /// <summary>
            /// Returns a new ViewCell each call, so each list row gets its own tree of views.
            /// Bindings use relative paths, so they resolve against whatever item the list assigns
            /// as the cell's binding context.
            /// </summary>
            internal object LoadDataTemplate ()
            {
                ViewCell cell = new ViewCell ();

                Frame frame = new Frame {
                    HasShadow = true,
                    CornerRadius = 20,
                    BackgroundColor = Color.FromHex ("#7F000000"),
                    Margin = new Thickness (0, 5, 0, 0)
                };

                // Column 0 takes the remaining width for the text rows, column 1 is a 10-unit gap,
                // and column 2 is a 50-unit strip for the pickup button.
                Grid grid = new Grid ();
                grid.ColumnDefinitions.Add (new ColumnDefinition ());
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (10) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50) });
                // Eight auto-height rows, one per line of content; rows whose content is hidden
                // collapse to zero height.
                for (int row = 0; row < 8; row++)
                    grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });

                Label documentNoLabel = CreateLabel (NamedSize.Large, Color.White);
                documentNoLabel.Margin = new Thickness (0, 0, 0, 0);
                documentNoLabel.SetBinding (Label.TextProperty, new Binding ("DocumentNo"));
                documentNoLabel.FontAttributes = FontAttributes.Bold;
                AddToGrid (grid, documentNoLabel, 0, 0);

                Label customerNameLabel = CreateLabel (NamedSize.Medium, Color.Red);
                customerNameLabel.Margin = new Thickness (5, 0, 0, 0);
                customerNameLabel.SetBinding (Label.TextProperty, new Binding ("CustomerName"));
                customerNameLabel.FontAttributes = FontAttributes.Bold;
                AddToGrid (grid, customerNameLabel, 1, 0);

                Label emptyLabel = CreateLabel (NamedSize.Medium, Color.White);
                emptyLabel.Margin = new Thickness (5, 0, 0, 0);
                emptyLabel.Text = "";
                AddToGrid (grid, emptyLabel, 3, 0);

                // Caption, separator and value sit side by side at natural width; the address and
                // note rows use a caption grid instead so long values wrap within the remaining
                // width.
                StackLayout shipToCodeLayout = CreateHorizontalStack ();
                shipToCodeLayout.Children.Add (CreateCaptionLabel ("ShipToCode", false));
                shipToCodeLayout.Children.Add (CreateSeparatorLabel ());
                shipToCodeLayout.Children.Add (CreateValueLabel (new Binding ("ShipToCode")));
                AddToGrid (grid, shipToCodeLayout, 2, 0);

                // The caption and separator take column 0 and 1 at natural width, and the value
                // takes column 2, the rest.
                Grid addressGrid = CreateCaptionGrid ();
                Label addressCaption = CreateCaptionLabel ("Address", true);
                Grid.SetColumn (addressCaption, 0);
                addressGrid.Children.Add (addressCaption);
                Label addressSeparator = CreateSeparatorLabel ();
                Grid.SetColumn (addressSeparator, 1);
                addressGrid.Children.Add (addressSeparator);
                Label addressValue = CreateValueLabel (new Binding ("ShipToAddress"));
                Grid.SetColumn (addressValue, 2);
                addressGrid.Children.Add (addressValue);
                AddToGrid (grid, addressGrid, 3, 0);

                // A missing resource, or one that is not an IValueConverter, gives null here, and
                // the bindings below then pass ManifestNote through without conversion.
                IValueConverter stringToIsVisibleConverter = FindResource ("StringToIsVisibleConverter") as IValueConverter;

                Grid noteGrid = CreateCaptionGrid ();
                // The row grid and each of its three labels take their visibility from
                // ManifestNote through the same converter.
                noteGrid.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ManifestNote", converter: stringToIsVisibleConverter));
                Label noteCaption = CreateCaptionLabel ("Note", true);
                noteCaption.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ManifestNote", converter: stringToIsVisibleConverter));
                Grid.SetColumn (noteCaption, 0);
                noteGrid.Children.Add (noteCaption);
                Label noteSeparator = CreateSeparatorLabel ();
                noteSeparator.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ManifestNote", converter: stringToIsVisibleConverter));
                Grid.SetColumn (noteSeparator, 1);
                noteGrid.Children.Add (noteSeparator);
                Label noteValue = CreateValueLabel (new Binding ("ManifestNote"));
                noteValue.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ManifestNote", converter: stringToIsVisibleConverter));
                Grid.SetColumn (noteValue, 2);
                noteGrid.Children.Add (noteValue);
                AddToGrid (grid, noteGrid, 4, 0);

                StackLayout carrierLayout = CreateHorizontalStack ();
                carrierLayout.Children.Add (CreateCaptionLabel ("Carrier", false));
                carrierLayout.Children.Add (CreateSeparatorLabel ());
                carrierLayout.Children.Add (CreateValueLabel (new Binding ("Carrier")));
                AddToGrid (grid, carrierLayout, 5, 0);

                StackLayout carrierRefLayout = CreateHorizontalStack ();
                // Spanning three columns lets this row extend into the button's column, which the
                // button also occupies through its row span.
                Grid.SetColumnSpan (carrierRefLayout, 3);
                carrierRefLayout.Children.Add (CreateCaptionLabel ("CarrierRef", false));
                carrierRefLayout.Children.Add (CreateSeparatorLabel ());
                Label carrierRefValue = CreateValueLabel (new Binding ("CarrierRef"));
                // Only the displayed text is uppercased; the bound CarrierRef value is not
                // changed.
                carrierRefValue.TextTransform = TextTransform.Uppercase;
                carrierRefLayout.Children.Add (carrierRefValue);
                AddToGrid (grid, carrierRefLayout, 6, 0);

                StackLayout pickupDateLayout = CreateHorizontalStack ();
                Grid.SetColumnSpan (pickupDateLayout, 3);
                pickupDateLayout.Children.Add (CreateCaptionLabel ("PickupDate", false));
                pickupDateLayout.Children.Add (CreateSeparatorLabel ());
                // Looked up like the note converter; if it is not found, PickupDate is shown
                // without conversion.
                IValueConverter dateConverter = FindResource ("DateTimeToDateStringConverter") as IValueConverter;
                pickupDateLayout.Children.Add (CreateValueLabel (new Binding ("PickupDate", converter: dateConverter)));
                AddToGrid (grid, pickupDateLayout, 7, 0);

                Button pickupButton = new Button {
                    VerticalOptions = LayoutOptions.Center,
                    Text = "\uF48B",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize (NamedSize.Large, typeof (Button)),
                    Background = new SolidColorBrush (Color.Transparent),
                    TextColor = Color.Lime,
                    FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid"
                };
                // Spans all eight rows so the button stays vertically centred beside the whole
                // card.
                Grid.SetRowSpan (pickupButton, 8);
                // The source is the element named "PickupManifests" found through ancestors, so
                // the command comes from that element's binding context rather than from the row
                // item.
                pickupButton.SetBinding (Button.CommandProperty, new Binding ("BindingContext.PickupManifestCommand", source: FindReference ("PickupManifests")));
                // Path "." passes the row's own bound item to the command as its parameter.
                pickupButton.SetBinding (Button.CommandParameterProperty, new Binding ("."));
                AddToGrid (grid, pickupButton, 0, 2);

                frame.Content = grid;
                cell.View = frame;
                return cell;
            }

            /// <summary>
            /// Sets the attached row and column before adding the view; a span set earlier on the
            /// view is kept.
            /// </summary>
            private static void AddToGrid (Grid grid, View view, int row, int column)
            {
                Grid.SetRow (view, row);
                Grid.SetColumn (view, column);
                grid.Children.Add (view);
            }

            /// <summary>
            /// The font size is resolved for the named size on the Label type, so each caller picks
            /// only size and colour.
            /// </summary>
            private static Label CreateLabel (NamedSize size, Color textColor)
            {
                return new Label {
                    TextColor = textColor,
                    FontSize = Device.GetNamedSize (size, typeof (Label))
                };
            }

            private static StackLayout CreateHorizontalStack ()
            {
                return new StackLayout {
                    Margin = new Thickness (5, 0, 0, 0),
                    Orientation = StackOrientation.Horizontal
                };
            }

            /// <summary>
            /// Three columns: Auto for the caption, Auto for the separator, Star for the value,
            /// with the same left margin as the horizontal stacks so all rows align.
            /// </summary>
            private static Grid CreateCaptionGrid ()
            {
                Grid captionGrid = new Grid {
                    Margin = new Thickness (5, 0, 0, 0)
                };
                captionGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
                captionGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
                captionGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
                return captionGrid;
            }

            /// <summary>
            /// The caption text is a translation binding for the given key, not the key itself;
            /// noWrap is true only for captions in caption grids, where the value column is the one
            /// meant to wrap.
            /// </summary>
            private static Label CreateCaptionLabel (string textKey, bool noWrap)
            {
                Label caption = CreateLabel (NamedSize.Small, Color.White);
                caption.SetBinding (Label.TextProperty, Translate (textKey));
                if (noWrap)
                    caption.LineBreakMode = LineBreakMode.NoWrap;
                caption.FontAttributes = FontAttributes.Bold;
                return caption;
            }

            private static Label CreateSeparatorLabel ()
            {
                Label separator = CreateLabel (NamedSize.Small, Color.White);
                separator.Text = " - ";
                return separator;
            }

            private static Label CreateValueLabel (BindingBase textBinding)
            {
                Label value = CreateLabel (NamedSize.Small, Color.White);
                value.SetBinding (Label.TextProperty, textBinding);
                return value;
            }

            /// <summary>
            /// ProvideValue is called with no service provider, and the resulting binding is
            /// attached directly to the caption's Text property.
            /// </summary>
            private static BindingBase Translate (string textKey)
            {
                return new TranslateExtension { Text = textKey }.ProvideValue (null);
            }

            /// <summary>
            /// Returns the value for the key from the first ancestor VisualElement whose resources
            /// contain it, so nearer ancestors listed first take priority over later ones.
            /// </summary>
            private object FindResource (string key)
            {
                if (ancestors != null) {
                    foreach (object parent in ancestors) {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out object value))
                            return value;
                    }
                }
                // Used when no ancestor holds the key or ancestors is null; null is returned when
                // the application has no such resource either.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue (key, out object applicationValue))
                    return applicationValue;
                return null;
            }

            /// <summary>
            /// Asks each Element ancestor, in order, for a named element and returns the first
            /// match, or null if none of them finds the name.
            /// </summary>
            private object FindReference (string name)
            {
                if (ancestors != null) {
                    foreach (object parent in ancestors) {
                        if (parent is Element element) {
                            object found = element.FindByName (name);
                            if (found != null)
                                return found;
                        }
                    }
                }
                return null;
            }
        }
    }
}
