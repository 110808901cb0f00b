/*
 * Holds the data for a titled table: header texts, rows of cell strings, row ids and a command for
 * row taps.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Prism.Mvvm;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{
    public class TableViewModel : BindableBase
    {
        private List<List<string>> _rows;
        private List<string> _headers;
        private string _title;
        
        /// <summary>
        /// Rows and Headers notify only when a new list is assigned; changes made inside an
        /// existing list raise nothing.
        /// </summary>
        public List<List<string>> Rows {
            get { return _rows; }
            set { SetProperty(ref _rows, value); }
        }
        
        public List<string> Headers {
            get { return _headers; }
            set { SetProperty(ref _headers, value); }
        }

        public ICommand RowTappedCommand { get; set; }
        public List<string> RowsIds { get; set; }
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
    }
}
