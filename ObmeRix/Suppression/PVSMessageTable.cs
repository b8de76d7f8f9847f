/*
 * Wraps a DataTable of suppress messages and tracks whether it has changed since it was last
 * marked clean. Change detection is event driven: the wrapper subscribes to the table's row and
 * clear events, the first such event sets the modified flag and unsubscribes, and setting
 * IsModified back to false resubscribes so the next change is caught. Renaming the table through
 * GetInternalTable and toggling the primary-file mark also set the flag. Disposing the wrapper
 * disposes the wrapped table.
 */
using System;
using System.Data;


namespace BelraVex.ObmeRix.Suppression
{
    public sealed class EVBENORMessageTable : IDisposable
    {
        public const string PrimarySuppressFileTemplateMessageTableName = "PrimarySuppressFileTemplateMessageTableName";
        private readonly DataTable _dataTable;
        private bool _isModified;
        private bool _isPrimarySuppressFile;
        private bool disposed = false;

        public bool IsPrimarySuppressFile
        {
            get { return _isPrimarySuppressFile; }
        }

        private string TableName
        {
            set
            {
                // Assigning the same name leaves the flag untouched, so repeated calls with one
                // project name do not count as a change.
                if (!_dataTable.TableName.Equals(value))
                {
                    _dataTable.TableName = value;
                    IsModified = true;
                }
            }
        }

        public bool IsModified
        {
            get
            {
                return _isModified;
            }
            set
            {
                if (!value)
                {
                    SubscribeToModificationEvents();
                }
                _isModified = value;
            }
        }

        public EVBENORMessageTable(DataTable messageTable, bool IsPrimarySuppressFile = false)
        {
            _dataTable = messageTable;
            _isPrimarySuppressFile = IsPrimarySuppressFile;

            SubscribeToModificationEvents();
        }

        internal void UpdatePrimarySuppressFileMark(bool value)
        {
            if (IsPrimarySuppressFile == value)
            {
                return;
            }
            _isPrimarySuppressFile = value;
            IsModified = true;
        }

        private void TableModified(object sender, EventArgs e)
        {
            IsModified = true;
            // Unsubscribing after the first event stops the handler from re-running on every later
            // row change while the flag is already set.
            UnSubscribeToModificationEvents();
        }

        private void UnSubscribeToModificationEvents()
        {
            _dataTable.RowChanged -= TableModified;
            _dataTable.RowDeleted -= TableModified;
            _dataTable.TableNewRow -= TableModified;
            _dataTable.TableCleared -= TableModified;
        }

        private void SubscribeToModificationEvents()
        {
            _dataTable.RowChanged += TableModified;
            _dataTable.RowDeleted += TableModified;
            _dataTable.TableNewRow += TableModified;
            _dataTable.TableCleared += TableModified;
        }

        public DataTable GetInternalTable(string projectName = PrimarySuppressFileTemplateMessageTableName)
        {
            // Passing the default constant, or omitting the argument, returns the table without
            // renaming it; any other name becomes the table name.
            if (!PrimarySuppressFileTemplateMessageTableName.Equals(projectName))
            {
                TableName = projectName;
            }
            return _dataTable;
        }

        public void Dispose(bool disposing)
        {
            if (this.disposed)
                return;
            if (disposing && _dataTable != null)
                _dataTable.Dispose();
            this.disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
