/*
 * A grid of shelf units. Row 0 holds bold, translated column captions. Each unit gets a row below
 * that, with numeric entries bound two-way to its measurements, a label bound to its volume, and a
 * button that runs DeleteUnit on the grid's own binding context with the unit's index. SetRows
 * rebuilds all of this from scratch, but only when Units is assigned. Adding to or removing from
 * the same list instance does not redraw the grid, and the button indexes stay as they were at the
 * last rebuild.
 */
using System.Collections.Generic;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;

namespace BRADAVEL.App.Controls
{
    /// <summary>
    /// The capacity calculator's shelf units, one row each: entries for the unit's measurements,
    /// its volume, and a remove button that runs the page's DeleteUnit command with the row's
    /// index. The rows are rebuilt when Units is assigned.
    /// </summary>
    public class ShelfUnitsGrid : Grid
    {
        /// <summary>
        /// Assigning the same list instance again counts as no change, so it does not call SetRows.
        /// </summary>
        public static readonly BindableProperty UnitsProperty =
            BindableProperty.Create(nameof(Units), typeof(IList<ShelfUnit>), typeof(ShelfUnitsGrid), null, BindingMode.OneWay, null,
                (bindable, oldValue, newValue) => ((ShelfUnitsGrid)bindable).SetRows());

        public IList<ShelfUnit> Units
        {
            get => (IList<ShelfUnit>)GetValue(UnitsProperty);
            set => SetValue(UnitsProperty, value);
        }

        /// <summary>
        /// The unit properties shown as entries, with the translation key and default caption of
        /// each column.
        /// </summary>
        private static readonly (string Path, string ResourceId, string Default)[] Fields =
        {
            (nameof(ShelfUnit.Length), "ShelfLength", "Length"),
            (nameof(ShelfUnit.Width), "ShelfWidth", "Width"),
            (nameof(ShelfUnit.NumberOfShelves), "NumberOfShelves", "Number of shelves"),
            (nameof(ShelfUnit.Thickness), "ShelfThickness", "Shelf thickness"),
            (nameof(ShelfUnit.FloorToBottomShelf), "FloorToBottomShelf", "Floor to bottom shelf")
        };

        public ShelfUnitsGrid()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;

            // Five fields plus the volume give six equal star columns (0 to 4 entries, 5 volume).
            // The extra auto-width column, number 6, holds the remove button.
            for (var i = 0; i < Fields.Length + 1; i++)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        }

        private void SetRows()
        {
            Children.Clear();
            // Row definitions are cleared too, so a shorter list leaves no empty rows behind.
            RowDefinitions.Clear();

            if (Units == null)
            {
                return;
            }

            // The markup extension is used here from code, only to look up translated captions
            // with their fallbacks.
            var translate = new TranslateExtension();

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (var column = 0; column < Fields.Length; column++)
            {
                Children.Add(new Label { Text = translate.GetTranslation(Fields[column].ResourceId, Fields[column].Default), FontAttributes = FontAttributes.Bold }, column, 0);
            }
            Children.Add(new Label { Text = translate.GetTranslation("ShelfUnitVolume", "Volume (litres)"), FontAttributes = FontAttributes.Bold }, Fields.Length, 0);

            for (var index = 0; index < Units.Count; index++)
            {
                var unit = Units[index];
                // Row 0 holds the captions, so unit 0 goes in row 1 and unit n in row n+1.
                var row = index + 1;
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                for (var column = 0; column < Fields.Length; column++)
                {
                    // Each entry's BindingContext is its unit, so the field path binds to that
                    // unit's property.
                    var entry = new Entry { Keyboard = Keyboard.Numeric, BackgroundColor = Color.LightYellow, BindingContext = unit };
                    entry.SetBinding(Entry.TextProperty, Fields[column].Path, BindingMode.TwoWay);
                    Children.Add(entry, column, row);
                }

                var volume = new Label { VerticalTextAlignment = TextAlignment.Center, BindingContext = unit };
                // Shows up to two decimals, so 12.345 gives "12.35" and 12 gives "12".
                volume.SetBinding(Label.TextProperty, nameof(ShelfUnit.Volume), stringFormat: "{0:0.##}");
                Children.Add(volume, Fields.Length, row);

                // The command is the page's (this grid's BindingContext), not the unit's.
                var remove = new Button { Text = translate.GetTranslation("Remove", "Remove"), CommandParameter = index };
                // With this grid as the source, the button follows whatever the grid's
                // BindingContext is, even if it is set after SetRows runs.
                remove.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteUnit", source: this));
                Children.Add(remove, Fields.Length + 1, row);
            }
        }
    }
}
