/*
 * Builds the manifest list's item template in code. Each item becomes a ViewCell holding a
 * rounded, half-transparent card, whose single-column grid stacks eight auto-height rows of labels
 * bound to the item's properties. WithBinding attaches a binding and returns the same element, so
 * bindings can be set inside the nested object and collection initializers. Converter resolves
 * value converters from the page's resources before falling back to the application's. Captions
 * bind through Translate, values bind to the cell's item, and an edit button in the top row passes
 * the item to a command taken from the LogisticsManifests binding context.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    public partial class LogisticsManifestsPage : ContentPage
    {
        /// <summary>
        /// Returns the element it was given, so bindings can be attached inline where a child is
        /// added to a layout. Nesting two calls sets two properties, as the note labels do with
        /// text and visibility. The generic constraint keeps the concrete type, so a Label comes
        /// back as a Label and still fits the Grid.Children.Add(view, column, row) overload the
        /// initializers use.
        /// </summary>
        static T WithBinding<T>(T target, BindableProperty property, BindingBase binding) where T : BindableObject
        {
            // The binding has no source of its own unless one was given, so it resolves against
            // the element's BindingContext. Inside a ViewCell that BindingContext is the list item
            // the cell shows.
            target.SetBinding(property, binding);
            // The same instance goes back, not a copy, so bindings set by nested calls all land on
            // the one element that ends up in the layout.
            return target;
        }

        /// <summary>
        /// Looks in the page's own Resources first, so a page-level converter wins over an
        /// application-wide one with the same key. The fallback indexer throws if the key is in
        /// neither dictionary, and the cast throws if the resource is not an IValueConverter. Each
        /// call does a fresh lookup.
        /// </summary>
        IValueConverter Converter(string key) =>
            (IValueConverter)(Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key]);

        /// <summary>
        /// The lambda is a factory that the list runs each time it needs a new cell. Every cell
        /// therefore gets its own view tree, with bindings that follow whichever item the cell is
        /// given. Each call to LoadDataTemplate also returns a new DataTemplate.
        /// </summary>
        DataTemplate LoadDataTemplate() => new DataTemplate(() =>
        {
            // Named sizes are platform-dependent doubles taken for Label. They are read inside the
            // factory, so each new cell measures them again. Large is shared by the document
            // number and the edit icon, medium by the customer name, and small by every caption
            // and value below.
            var large = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            var medium = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            var small = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            // FromRgba with integer arguments scales each channel by 255, so an alpha of 127 gives
            // about 0.5 opacity: half-transparent black behind white text. The top margin of 5
            // leaves a gap between consecutive cards.
            return new ViewCell
            {
                View = new Frame
                {
                    HasShadow = true,
                    CornerRadius = 20,
                    BackgroundColor = Color.FromRgba(0, 0, 0, 127),
                    Margin = new Thickness(0,5,0,0),
                    Content = new Grid
                    {
                        ColumnDefinitions =
                        {
                           new ColumnDefinition
                           {

                           }
                        },
                        RowDefinitions =
                        {
                            new RowDefinition
                            {
                                // There are eight Auto rows, indexed 0 to 7: number and edit
                                // button, customer, ship-to code, address, note, date created,
                                // username, and date sent to logistics. Each row is as tall as its
                                // content. The single column has no width set, so it fills the
                                // card.
                                Height = GridLength.Auto
                            },
                            new RowDefinition
                            {
                                Height = GridLength.Auto
                            },
                            new RowDefinition
                            {
                                Height = GridLength.Auto
                            },
                            new RowDefinition
                            {
                                Height = GridLength.Auto
                            },
                            new RowDefinition
                            {
                                Height = GridLength.Auto
                            },
                            new RowDefinition
                            {
                                Height = GridLength.Auto
                            },
                            new RowDefinition
                            {
                                Height = GridLength.Auto
                            },
                            new RowDefinition
                            {
                                Height = GridLength.Auto
                            },
                        },
                        Children =
                        {
                            {
                                WithBinding(new Label
                                {
                                    Margin = new Thickness(0,0,0,0),
                                    TextColor = Color.White,
                                    FontSize = large,
                                    FontAttributes = FontAttributes.Bold
                                }, Label.TextProperty, new Binding("DocumentNo")),
                                0, 0
                            },
                            {
                                WithBinding(new Label
                                {
                                    Margin = new Thickness(5,0,0,0),
                                    TextColor = Color.Red,
                                    FontSize = medium,
                                    FontAttributes = FontAttributes.Bold
                                }, Label.TextProperty, new Binding("CustomerName")),
                                0, 1
                            },
                            {
                                new Label
                                {
                                    // This label has empty text and sits in column 0, row 3, which
                                    // is the same cell the address grid is added to below. The two
                                    // views are drawn one over the other.
                                    Margin = new Thickness(5,0,0,0),
                                    TextColor = Color.White,
                                    Text = "",
                                    FontSize = small
                                },
                                0, 3
                            },
                            {
                                new StackLayout
                                {
                                    // Rows 2 and 5 to 7 share one pattern. A horizontal
                                    // StackLayout holds a bold translated caption, a " - "
                                    // separator and the bound value. A left margin of 5 lines them
                                    // up with the customer name.
                                    Margin = new Thickness(5,0,0,0),
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        WithBinding(new Label
                                        {
                                            TextColor = Color.White,
                                            FontSize = small,
                                            FontAttributes = FontAttributes.Bold
                                        }, Label.TextProperty, Translate("ShipToCode")),
                                        new Label
                                        {
                                            TextColor = Color.White,
                                            Text = " - ",
                                            FontSize = small
                                        },
                                        WithBinding(new Label
                                        {
                                            TextColor = Color.White,
                                            FontSize = small
                                        }, Label.TextProperty, new Binding("ShipToCode"))
                                    }
                                },
                                0, 2
                            },
                            {
                                new Grid
                                {
                                    // The address row uses a grid instead of a StackLayout. The
                                    // Star column then limits the value label to the width left
                                    // after the caption and separator, so a long address wraps
                                    // inside the card instead of running past it.
                                    Margin = new Thickness(5,0,0,0),
                                    ColumnDefinitions =
                                    {
                                        new ColumnDefinition
                                        {
                                            // The Auto columns size the caption and separator to
                                            // their text, and the caption is NoWrap so it keeps
                                            // one line. The Star third column takes all the
                                            // remaining width, for example a 300-wide row with a
                                            // 60-wide caption and 15-wide separator leaves 225 for
                                            // the address.
                                            Width = GridLength.Auto
                                        },
                                        new ColumnDefinition
                                        {
                                            Width = GridLength.Auto
                                        },
                                        new ColumnDefinition
                                        {
                                            Width = GridLength.Star
                                        }
                                    },
                                    Children =
                                    {
                                        {
                                            WithBinding(new Label
                                            {
                                                TextColor = Color.White,
                                                FontSize = small,
                                                FontAttributes = FontAttributes.Bold,
                                                LineBreakMode = LineBreakMode.NoWrap
                                            }, Label.TextProperty, Translate("Address")),
                                            0, 0
                                        },
                                        {
                                            new Label
                                            {
                                                // The separator goes in column 1, the caption in
                                                // column 0 and the value in column 2, all on the
                                                // inner grid's only row, row 0.
                                                TextColor = Color.White,
                                                Text = " - ",
                                                FontSize = small
                                            },
                                            1, 0
                                        },
                                        {
                                            WithBinding(new Label
                                            {
                                                TextColor = Color.White,
                                                FontSize = small
                                            }, Label.TextProperty, new Binding("ShipToAddress")),
                                            2, 0
                                        }
                                    }
                                },
                                0, 3
                            },
                            {
                                WithBinding(new Grid
                                {
                                    Margin = new Thickness(5,0,0,0),
                                    ColumnDefinitions =
                                    {
                                        new ColumnDefinition
                                        {
                                            // The note row copies the address layout, but the grid
                                            // and each of its three labels bind IsVisible to
                                            // ManifestNote through StringToIsVisibleConverter. The
                                            // caption, separator and note are therefore shown or
                                            // hidden together with the grid, depending on what the
                                            // converter returns for the note string.
                                            Width = GridLength.Auto
                                        },
                                        new ColumnDefinition
                                        {
                                            Width = GridLength.Auto
                                        },
                                        new ColumnDefinition
                                        {
                                            Width = GridLength.Star
                                        }
                                    },
                                    Children =
                                    {
                                        {
                                            WithBinding(WithBinding(new Label
                                            {
                                                TextColor = Color.White,
                                                FontSize = small,
                                                FontAttributes = FontAttributes.Bold,
                                                LineBreakMode = LineBreakMode.NoWrap
                                            }, Label.TextProperty, Translate("Note")),
                                            VisualElement.IsVisibleProperty, new Binding("ManifestNote", converter: Converter("StringToIsVisibleConverter"))),
                                            0, 0
                                        },
                                        {
                                            WithBinding(new Label
                                            {
                                                TextColor = Color.White,
                                                Text = " - ",
                                                FontSize = small
                                            }, VisualElement.IsVisibleProperty, new Binding("ManifestNote", converter: Converter("StringToIsVisibleConverter"))),
                                            1, 0
                                        },
                                        {
                                            WithBinding(WithBinding(new Label
                                            {
                                                TextColor = Color.White,
                                                FontSize = small
                                            }, Label.TextProperty, new Binding("ManifestNote")),
                                            VisualElement.IsVisibleProperty, new Binding("ManifestNote", converter: Converter("StringToIsVisibleConverter"))),
                                            2, 0
                                        }
                                    }
                                }, VisualElement.IsVisibleProperty, new Binding("ManifestNote", converter: Converter("StringToIsVisibleConverter"))),
                                0, 4
                            },
                            {
                                new StackLayout
                                {
                                    // CreatedDateTime is formatted through
                                    // DateTimeToDateStringConverter, which Converter finds in the
                                    // page or application resources. The same converter formats
                                    // ManifestStatusDateTime in row 7.
                                    Margin = new Thickness(5,0,0,0),
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        WithBinding(new Label
                                        {
                                            TextColor = Color.White,
                                            FontSize = small,
                                            FontAttributes = FontAttributes.Bold
                                        }, Label.TextProperty, Translate("DateCreated")),
                                        new Label
                                        {
                                            TextColor = Color.White,
                                            Text = " - ",
                                            FontSize = small
                                        },
                                        WithBinding(new Label
                                        {
                                            TextColor = Color.White,
                                            FontSize = small
                                        }, Label.TextProperty, new Binding("CreatedDateTime", converter: Converter("DateTimeToDateStringConverter")))
                                    }
                                },
                                0, 5
                            },
                            {
                                new StackLayout
                                {
                                    // TextTransform.Uppercase changes only how the username is
                                    // displayed; the bound CreatedUsername value stays as it is.
                                    Margin = new Thickness(5,0,0,0),
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        WithBinding(new Label
                                        {
                                            TextColor = Color.White,
                                            FontSize = small,
                                            FontAttributes = FontAttributes.Bold
                                        }, Label.TextProperty, Translate("Username")),
                                        new Label
                                        {
                                            TextColor = Color.White,
                                            Text = " - ",
                                            FontSize = small
                                        },
                                        WithBinding(new Label
                                        {
                                            TextColor = Color.White,
                                            FontSize = small,
                                            TextTransform = TextTransform.Uppercase
                                        }, Label.TextProperty, new Binding("CreatedUsername"))
                                    }
                                },
                                0, 6
                            },
                            {
                                new StackLayout
                                {
                                    // This last row, row 7, shows ManifestStatusDateTime through
                                    // the same date converter as row 5. The edit button added
                                    // after it is placed back in row 0, not in a row of its own.
                                    Margin = new Thickness(5,0,0,0),
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        WithBinding(new Label
                                        {
                                            TextColor = Color.White,
                                            FontSize = small,
                                            FontAttributes = FontAttributes.Bold
                                        }, Label.TextProperty, Translate("SentToLogistics")),
                                        new Label
                                        {
                                            TextColor = Color.White,
                                            Text = " - ",
                                            FontSize = small
                                        },
                                        WithBinding(new Label
                                        {
                                            TextColor = Color.White,
                                            FontSize = small
                                        }, Label.TextProperty, new Binding("ManifestStatusDateTime", converter: Converter("DateTimeToDateStringConverter")))
                                    }
                                },
                                0, 7
                            },
                            {
                                WithBinding(WithBinding(new Button
                                {
                                    Text = "\uF044",
                                    FontSize = large,
                                    TextColor = Color.Yellow,
                                    BackgroundColor = Color.Transparent,
                                    HorizontalOptions = LayoutOptions.End,
                                    FontFamily = "Font Awesome 5 Free-Solid-900.otf#Font Awesome 5 Free Solid"
                                }, Button.CommandProperty, new Binding("BindingContext.EditManifestCommand", source: LogisticsManifests)),
                                Button.CommandParameterProperty, new Binding(".")),
                                0, 0
                            }
                        }
                    }
                }
            };
        });
    }
}
