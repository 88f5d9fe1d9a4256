/*
 * Abstract base for entries in a client-side folder tree, carrying an identifier, name, size,
 * creation time and parent folder. CurrentState, Progress and IsSelected raise PropertyChanged on
 * every assignment, even when the value is unchanged, so bound views refresh; the other properties
 * raise nothing.
 */
using System;
using System.ComponentModel;

using GPProtocol;

namespace GPClient.Entity
{
    public abstract class DirectoryItem : INotifyPropertyChanged
    {
        public abstract string TypeName { get; }
        public abstract long Length { get; set; }

        public long ID { get; set; }
        public string Name {get;set;}
        public DateTime CreationTime {get;set;}
        public ClientFolderInfo Folder { get; set; }

        private ItemState m_CurrentState;
        public ItemState CurrentState
        {
            get { return m_CurrentState; }
            set
            {
                m_CurrentState = value;

                OnPropertyChanged(new PropertyChangedEventArgs("CurrentState"));
            }
        }
        private int m_Progress;
        public int Progress
        {
            get { return m_Progress; }
            set
            {
                m_Progress = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Progress"));
            }
        }

        public string Path
        {
            get 
            {
                // With no parent folder the item counts as top-level and Path is just Name;
                // otherwise, for example, Folder.Path "root\docs" and Name "a.txt" give
                // "root\docs\a.txt".
                if (Folder != null) return Folder.Path + "\\" + Name;
                else return Name;
            }
        }
        
        public DirectoryItem()
        {
            // Defaults to local time at construction; the public setter can overwrite it.
            CreationTime = DateTime.Now;
        }

        private bool m_IsSelected;
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                m_IsSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscribers this does nothing.
            if (PropertyChanged != null) PropertyChanged(this, e);
        }
    }
}
