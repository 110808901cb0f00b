/*
 * Wraps one answer option of a question for binding. It copies Key, Value and Checked from the
 * model once, at construction, and raises CheckedChanged whenever Checked is assigned.
 */
using System;
using Prism.Mvvm;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.ViewModels
{
    public class QuestionAnswerOptionViewModel : BindableBase
    {
        private bool _checked;
        private bool _isNotMerge;

        public QuestionAnswerOptionViewModel(QuestionAnswerOption model)
        {
            Checked = model.Checked;
            Key = model.Key;
            Value = model.Value;
        }

        public string Key { get; set; }

        public string Value { get; set; }

        public bool Checked {
            get => _checked;
            set {
                SetProperty(ref _checked, value);
                // CheckedChanged fires on every assignment, even when the value is unchanged. The
                // constructor's assignment also fires it, before anyone can subscribe.
                OnCheckedChanged();
            }
        }
        
        public bool IsNotMerge {
            get => _isNotMerge;
            set {
                SetProperty(ref _isNotMerge, value);
            }
        }

        public event EventHandler CheckedChanged;

        protected virtual void OnCheckedChanged()
        {
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
