/*
 * Builds a WPF element tree for a calculation operand. A value without an explanation becomes a
 * plain label. Any other value becomes a horizontal panel that renders the explanation's operands
 * recursively. Each explained value starts collapsed to its clickable value, and clicking that
 * value switches between the value alone and the full bracketed expression; nested panels keep
 * their own expanded or collapsed state.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALRAREX.Application.UI.UIElemente
{
    internal class CalculationViewBuilder
    {
        public static FrameworkElement CreateOperand(Calculations.CalculationOperand node)
        {
            // Rounds to at most three decimals, drops trailing zeros and appends the unit with no
            // space; with a period separator, 1.23456 with unit "m" becomes "1.235m" and 2.0
            // becomes "2m".
            string formattedValue = node.Value.ToString("0.###", App.CULTURE) + node.Unit;

            // A null Explanation marks a leaf value, which is shown as plain text and cannot be
            // clicked.
            if (node.Explanation == null)
            {
                TextBlock label = new TextBlock
                {
                    Text = formattedValue,
                    ToolTip = node.Description
                };
                // A zero initial delay shows the description tooltip as soon as the pointer is
                // over the label.
                label.SetValue(ToolTipService.InitialShowDelayProperty, 0);
                return label;
            }

            // Create nested expression
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };

            LinkLabel valueLabel = new LinkLabel
            {
                Text = formattedValue,
                ToolTip = node.Description
            };
            valueLabel.SetValue(ToolTipService.InitialShowDelayProperty, 0);

            // When expanded the panel reads "(value = a op b)", so value 3 with operator + and
            // operands 1 and 2 gives "(3 = 1 + 2)". This bracket is child 0, which the click
            // handler checks to tell the panel's state.
            TextBlock openbracket = new TextBlock { Text = "(" };
            openbracket.Visibility = Visibility.Collapsed;
            panel.Children.Add(openbracket);

            panel.Children.Add(valueLabel);
            TextBlock equal = new TextBlock { Text = " = " };
            panel.Children.Add(equal);

            bool first = true;
            string op = " " + node.Explanation.Operator + " ";
            // Each operand is rendered recursively, so an operand with its own explanation becomes
            // a nested collapsible panel. The operator text goes only between operands, never
            // before the first.
            foreach (var childNode in node.Explanation.Operands)
            {
                var childRender = CreateOperand(childNode);

                if (!first)
                { 
                    panel.Children.Add(new TextBlock { Text = op });
                }
                else
                {
                    first = false;
                }

                panel.Children.Add(childRender);
            }

            // Switch visibility when clicking the LinkLabel
            valueLabel.Clicked += (sender, e) =>
            {
                // Child 0 is the opening bracket, which is collapsed exactly when the expression
                // is collapsed, so its visibility tells which way to switch.
                if (!panel.Children[0].IsVisible)
                {
                    ShowAll(panel.Children);
                }
                else
                {
                    HideAllBut(panel.Children, valueLabel);
                }
            };

            TextBlock closebracket = new TextBlock { Text = ")" };
            panel.Children.Add(closebracket);

            // Runs after the closing bracket is added, so the panel starts with everything but the
            // value label collapsed, brackets included.
            HideAllBut(panel.Children, valueLabel);
            return panel;
        }

        /// <summary>
        /// Collapses only direct children; a nested panel is hidden with its parent but keeps its
        /// own inner state for when the parent is shown again.
        /// </summary>
        private static void HideAllBut(UIElementCollection children, UIElement element)
        {
            foreach (UIElement ele in children)
            {
                if (ele != element)
                {
                    ele.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Shows every direct child; nested panels appear in whatever state they were last left in.
        /// </summary>
        private static void ShowAll(UIElementCollection children)
        {
            foreach (UIElement ele in children)
            {
                ele.Visibility = Visibility.Visible;
            }
        }
    }
}
