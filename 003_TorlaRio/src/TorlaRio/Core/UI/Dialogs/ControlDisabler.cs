/*
 * Puts a WPF element tree into a read-only state by walking it and applying a per-type action to
 * each control whose exact type has been registered. A static list holds one disabler per type and
 * is filled with six defaults when the class is first used. Register adds more types, and
 * MakeReadonly finds each action through Find. The walk stops at any matched control, follows tab
 * items for a TabControl, follows only the content of other content controls, and otherwise
 * follows visual children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace TorlaRio.Core.UI.Dialogs
{
    public static class ControlDisabler
    {
        /// <summary>
        /// Searched in insertion order, and holds at most one entry per exact type because Register
        /// rejects repeats.
        /// </summary>
        private static readonly List<IDisabler> Types = new List<IDisabler>();

        static ControlDisabler()
        {
            Register<TextBox>(x => x.IsReadOnly = true);
            Register<ComboBox>(x => x.IsEnabled = false);
            Register<ToggleButton>(x => x.IsEnabled = false);
            Register<CheckBox>(x => x.IsEnabled = false);
            Register<Button>(x => x.IsEnabled = false);
            Register<RadioButton>(x => x.IsEnabled = false);
        }

        public static void Register<T>(Action<T> disable)
            where T : DependencyObject
        {
            Type t = typeof(T);
            // The first registration wins: a later call for a type that is already registered is
            // ignored and does not replace the action.
            if (Types.Any(x => x.CanApplyTo(t)))
                return;

            Types.Add(new Disabler<T>(disable));
        }

        public static void MakeReadonly(DependencyObject parent)
        {
            // Lookup is by exact runtime type, and parent must not be null.
            IDisabler disabler = Find(parent.GetType());
            if (disabler != null)
            {
                disabler.Disable(parent);
                return;
            }

            if (parent is TabControl)
            {
                foreach (DependencyObject item in ((TabControl)parent).Items.OfType<DependencyObject>())
                {
                    MakeReadonly(item);
                }
            }
            else
            {
                var contentCtl = parent as ContentControl;
                if (contentCtl != null && contentCtl.Content is DependencyObject)
                {
                    //for Expander
                    MakeReadonly((DependencyObject)contentCtl.Content);
                }
                else
                {
                    var childCount = VisualTreeHelper.GetChildrenCount(parent);

                    for (var i = 0; i < childCount; i++)
                    {
                        DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                        MakeReadonly(child);
                    }
                }
            }
        }

        private static IDisabler Find(Type t)
        {
            return Types.FirstOrDefault(x => x.CanApplyTo(t));
        }

        private interface IDisabler
        {
            bool CanApplyTo(Type t);

            void Disable(object o);
        }

        private class Disabler<T> : IDisabler
        {
            private readonly Action<T> disableItem;
            private readonly Type AppliesTo = typeof(T);

            public Disabler(Action<T> disable)
            {
                disableItem = disable;
            }

            public bool CanApplyTo(Type t)
            {
                // This is exact equality, not assignability, so CheckBox and RadioButton need
                // their own entries besides ToggleButton.
                return AppliesTo == t;
            }

            public void Disable(object o)
            {
                T obj = (T)o;
                disableItem(obj);
            }
        }
    }
}
