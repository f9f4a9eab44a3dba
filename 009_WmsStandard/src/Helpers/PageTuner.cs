/*
 * Builds the list-row template for process and item pages and fills in the per-cell HTML text of
 * grid-style descriptions. TuneDataTemplate returns a DataTemplate whose factory builds a
 * four-column row with a multi-select check image, a colored strip, the description, and the more
 * and sync buttons, with every command and value bound by name to the row's view model. In grid
 * format, each description cell subscribes to HtmlView_BindingContextChanged, which asks the row's
 * ProcessViewModel or ItemViewModel for the text of that cell once the list assigns the row's
 * item. Gesture wiring differs on UWP, and iOS rows use CustomViewCell instead of ViewCell.
 */
using StackLayout = MR.Gestures.StackLayout;
using Syncfusion.DataSource.Extensions;
using System;
using WmsStandard.Controls;
using WmsStandard.ViewModel;
using Xamarin.Forms;
using WmsStandard.Resources;
using FFImageLoading.Forms;
using Common.CoreStandard;
using Common.CoreStandard.Controls;

namespace WmsStandard.Helpers
{
    public class PageTuner
    {
        /// <summary>
        /// Both flags read Device.RuntimePlatform on every access, so margins, paddings and
        /// gestures follow the platform the app runs on.
        /// </summary>
        private bool _iOS => Device.RuntimePlatform == Device.iOS;

        private bool _uwp => Device.RuntimePlatform == Device.UWP;

        /// <summary>
        /// maxColumnIndex and maxRowIndex are inclusive and are used only for non-sequential
        /// formats: values 1 and 2 give 2 star-width columns and 6 HTML cells, one for each
        /// (column, row) pair from (0,0) to (1,2).
        /// </summary>
        public DataTemplate TuneDataTemplate(PageListType pageType, DescriptionFormat descriptionFormat, int maxColumnIndex, int maxRowIndex)
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // views, and all bindings resolve against that row's item.
            return new DataTemplate(() =>
            {
                // Columns hold, in order: the auto-sized check image, a 10-unit strip, the
                // star-width description, and the auto-sized more and sync buttons. The vertical
                // margin is 0 on iOS, and 5 above and 10 below elsewhere.
                var grid = new Grid
                {
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition {Height = GridLength.Auto}
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition{Width = GridLength.Auto},
                        new ColumnDefinition{Width = 10},
                        new ColumnDefinition{Width = GridLength.Star},
                        new ColumnDefinition{Width = GridLength.Auto}
                    },
                    Margin = new Thickness(0, _iOS ? 0 : 5, 0, _iOS ? 0 : 10)
                };
                grid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

                var checkLayout = new StackLayout
                {
                    Margin = new Thickness(_iOS ? 9 :5,0,0,0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                checkLayout.GestureRecognizers.Add(new TapGestureRecognizer());
                var twoTapsCheckGesture = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 2
                };
                twoTapsCheckGesture.SetBinding(TapGestureRecognizer.CommandProperty, "CheckAllPositions");
                checkLayout.GestureRecognizers.Add(twoTapsCheckGesture);
                // A single tap toggles this row's position, while a long press or the double tap
                // above runs CheckAllPositions.
                checkLayout.SetBinding(StackLayout.TappedCommandProperty, "CheckPosition");
                checkLayout.SetBinding(StackLayout.LongPressedCommandProperty, "CheckAllPositions");

                var checkImage = new CachedImage
                {
                    HeightRequest = 50,
                    WidthRequest = 50,
                    InputTransparent = true,
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Center
                };
                checkImage.SetBinding(CachedImage.SourceProperty, "CheckImage");
                // Source and both placeholders bind to the same CheckImage, so the bound picture
                // also shows while it loads or fails to load.
                checkImage.SetBinding(CachedImage.LoadingPlaceholderProperty, "CheckImage");
                checkImage.SetBinding(CachedImage.ErrorPlaceholderProperty, "CheckImage");
                checkImage.SetBinding(VisualElement.IsVisibleProperty, "ShowMultiChoiceButton");
                checkLayout.Children.Add(checkImage);

                #region Left main info

                var singleTap = new TapGestureRecognizer();
                singleTap.SetBinding(TapGestureRecognizer.CommandProperty, pageType == PageListType.Processes ? "OpenProcess" : "OpenItem");
                var twoTapsTap = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 2
                };
                // A double tap on the strip or the description runs the row's LongPressedCommand.
                twoTapsTap.SetBinding(TapGestureRecognizer.CommandProperty, "LongPressedCommand");

                var leftGreyStrip = new StackLayout();
                
                //UWP Gestures work in the other way:(
                if (_uwp)
                {
                    // The tapped command opens a process on process pages and an item on every
                    // other page type; only platforms other than UWP also get the double-tap
                    // recognizer.
                    leftGreyStrip.SetBinding(StackLayout.TappedCommandProperty, pageType == PageListType.Processes ? "OpenProcess" : "OpenItem");
                }
                else
                {
                    leftGreyStrip.SetBinding(StackLayout.TappedCommandProperty, pageType == PageListType.Processes ? "OpenProcess" : "OpenItem");
                    leftGreyStrip.GestureRecognizers.Add(twoTapsTap);
                }

                // The strip fills the 10-unit column with the color bound from StripHexColor.
                leftGreyStrip.SetBinding(VisualElement.BackgroundColorProperty, "StripHexColor");

                var centerMainInfo = new StackLayout {HorizontalOptions = LayoutOptions.FillAndExpand};
                //UWP Gestures work in the other way:(
                if (_uwp)
                {
                    centerMainInfo.SetBinding(StackLayout.TappedCommandProperty, pageType == PageListType.Processes ? "OpenProcess" : "OpenItem");
                }
                else
                {
                    // The same double-tap recognizer instance is added here and to the strip.
                    centerMainInfo.GestureRecognizers.Add(twoTapsTap);
                    centerMainInfo.SetBinding(StackLayout.TappedCommandProperty, pageType == PageListType.Processes ? "OpenProcess" : "OpenItem");
                }

                #endregion

                // Sequential format shows one HTML description, and any other format lays the fields out
                // in a grid of cells.
                if (descriptionFormat == DescriptionFormat.Sequential)
                {
                    var description = new ExtendedHtmlView
                    {
                        TextColor = Color.Black,
                        InputTransparent = true
                    };
                    // The description is set as HTML, and InputTransparent passes touches through
                    // to centerMainInfo's gestures.
                    description.SetBinding(HtmlView.TextProperty, "Description");

                    centerMainInfo.Children.Add(description);
                }
                else
                {
                    var descriptionGrid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        InputTransparent = true
                    };

                    // Each column gets a star width, so all description columns share the
                    // available width equally.
                    for (var columns = 0; columns <= maxColumnIndex; columns++)
                    {
                        descriptionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                        for (var rows = 0; rows <= maxRowIndex; rows++)
                        {
                            // A row definition is appended for every cell, so the grid holds
                            // (maxColumnIndex + 1) × (maxRowIndex + 1) auto rows, while the views
                            // occupy only rows 0 to maxRowIndex; the empty auto rows have no
                            // content, and with RowSpacing 0 they take no height.
                            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            var view = new ExtendedHtmlView
                            {
                                VerticalOptions = LayoutOptions.Start,
                                TextColor = Color.Black,
                                InputTransparent = true,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                ColumnIndex = columns,
                                RowIndex = rows
                            };
                            // These cells bind no text; the handler fills each one in from its
                            // ColumnIndex and RowIndex whenever the list assigns or changes the
                            // row's item.
                            view.BindingContextChanged += HtmlView_BindingContextChanged;

                            // Children.Add takes the column first and then the row, matching the
                            // ColumnIndex and RowIndex stored on the view.
                            descriptionGrid.Children.Add(view, columns, rows);
                        }
                    }

                    centerMainInfo.Children.Add(descriptionGrid);
                }

                #region Right main info

                // Right padding is 15 on most platforms and 30 on UWP.
                var rightInfo = new StackLayout
                {
                    Padding = !_uwp ? new Thickness(0, 0, 15, 0) : new Thickness(0, 0, 30, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                if (_uwp)
                {
                    rightInfo.SetBinding(StackLayout.TappedCommandProperty, "MoreOptions");
                }
                else
                {
                    var tapOptions = new TapGestureRecognizer();
                    tapOptions.SetBinding(TapGestureRecognizer.CommandProperty, "MoreOptions");
                    // On platforms other than UWP, the tapped command is bound as well, so the
                    // more button opens the options on every platform.
                    rightInfo.SetBinding(StackLayout.TappedCommandProperty, "MoreOptions");
                }

                var syncCashedImage = new CachedImage
                {
                    HeightRequest = 32,
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = "more_gray.png",
                    LoadingPlaceholder = "more_gray.png",
                    ErrorPlaceholder = "more_gray.png"
                };
                // The "more" icon is fixed, and only its visibility follows the item.
                syncCashedImage.SetBinding(VisualElement.IsVisibleProperty, "MoreButtonVisible");
                rightInfo.Children.Add(syncCashedImage);

                var syncInfo = new StackLayout
                {
                    Padding = new Thickness(0,0,15,0),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The sync area binds MoreOptions to TappingCommand rather than TappedCommand.
                syncInfo.SetBinding(StackLayout.TappingCommandProperty, "MoreOptions");

                var syncCashedNoColored = new CachedImage
                {
                    HeightRequest = 32,
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Center
                };
                syncCashedNoColored.SetBinding(VisualElement.IsVisibleProperty, "SyncButtonVisible");
                // The sync icon and both of its placeholders follow SyncImageChoice, and it shows
                // only while SyncButtonVisible is true.
                syncCashedNoColored.SetBinding(CachedImage.SourceProperty, "SyncImageChoice");
                syncCashedNoColored.SetBinding(CachedImage.LoadingPlaceholderProperty, "SyncImageChoice");
                syncCashedNoColored.SetBinding(CachedImage.ErrorPlaceholderProperty, "SyncImageChoice");

                syncInfo.Children.Add(syncCashedNoColored);

                #endregion
				
                grid.Children.Add(checkLayout,0,0);
                grid.Children.Add(leftGreyStrip, 1, 0);
                grid.Children.Add(centerMainInfo, 2, 0);
                grid.Children.Add(rightInfo, 3, 0);
                // syncInfo shares column 3 with rightInfo, so the two occupy the same cell, with
                // syncInfo added last and therefore layered above.
                grid.Children.Add(syncInfo, 3, 0);

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS the grid goes into a CustomViewCell; every other platform uses a
                    // plain ViewCell, each wrapping the grid in a StackLayout.
                    return new CustomViewCell {View = new StackLayout {Children = {grid}}};
                }

                return new ViewCell { View = new StackLayout { Children = { grid } } };
            });
        }

        /// <summary>
        /// Passes the cell's column index first and its row index second to GetFieldByRowAndColumn.
        /// ProcessViewModel is checked before ItemViewModel, and any other context, null included,
        /// leaves the text unchanged.
        /// </summary>
        private void HtmlView_BindingContextChanged(object sender, EventArgs e)
        {
            if (!(sender is ExtendedHtmlView view))
            {
                return;
            }

            if (view.BindingContext is ProcessViewModel processViewModel)
            {
                string value = processViewModel.GetFieldByRowAndColumn(view.ColumnIndex, view.RowIndex);
                view.Text = value;
            }
            else
            {
                if (view.BindingContext is ItemViewModel itemViewModel)
                {
                    string value = itemViewModel.GetFieldByRowAndColumn(view.ColumnIndex, view.RowIndex);
                    view.Text = value;
                }
            }
        }
    }
}
