/*
 * Holds one selectable row in the type list that SpecifyTypesEventHandler reads. GroupName places
 * the row under "Types In Family" or "Types In Catalog", and IsChecked marks it for loading.
 * ParamValue maps parameter names to values, and the handler reads its "Type Name" entry. Each
 * setter raises PropertyChanged only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Newtonsoft.Json;

namespace GaldaRix.FamilyBrowser.Model
{
    public class WTFamilyType : INotifyPropertyChanged
    {
        private string m_GroupName;
        private bool m_IsChecked;
        private Visibility m_IsSearching;
        private Dictionary<string, object> m_ParamValue;

        public string GroupName
        {
            get { return m_GroupName; }
            set
            {
                if (!string.Equals(m_GroupName, value, StringComparison.Ordinal))
                {
                    m_GroupName = value;
                    NotifyPropertyChanged(nameof(GroupName));
                }
            }
        }
        public bool IsChecked
        {
            get { return m_IsChecked; }
            set
            {
                if (m_IsChecked != value)
                {
                    m_IsChecked = value;
                    NotifyPropertyChanged(nameof(IsChecked));
                }
            }
        }
        public Visibility IsSearching
        {
            get => m_IsSearching;
            set
            {
                if (m_IsSearching != value)
                {
                    m_IsSearching = value;
                    NotifyPropertyChanged(nameof(IsSearching));
                }
            }
        }
        public Dictionary<string, object> ParamValue
        {
            get { return m_ParamValue; }
            set
            {
                // Dictionary equality is by reference. Assigning a new dictionary with the same
                // entries still notifies, while editing the current one in place raises nothing.
                if (!Equals(m_ParamValue, value))
                {
                    m_ParamValue = value;
                    NotifyPropertyChanged(nameof(ParamValue));
                }
            }
        }

        /// <summary>
        /// name sets GroupName, not the type name. New rows start with IsSearching set to Visible.
        /// </summary>
        public WTFamilyType(string name, Dictionary<string, object> paramValue)
        {
            this.GroupName = name;
            this.ParamValue = paramValue;
            this.IsSearching = Visibility.Visible;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
