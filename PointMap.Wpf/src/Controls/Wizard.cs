/*
 * Hosts a sequence of pages in a dialog window and lets commands move between them, finish, or
 * cancel. The CurrentPage setter is the single place where pages are switched: it closes the old
 * page and opens the new one. Each command re-checks the current page's rules and validity when
 * asked whether it can execute. Closing sets DialogResult, which is true only while Source is
 * non-null.
 */
namespace PointMap.Wpf.Controls
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;

    public class Wizard : Window, INotifyPropertyChanged
    {
        private WizardPage _currentPage;
        /// <summary>
        /// Pages in the order they were added; the index in this list decides the order of
        /// navigation.
        /// </summary>
        private readonly Collection<WizardPage> _pages;
        /// <summary>
        /// The object given to pages as they are added; Cancel nulls it to mark the dialog as
        /// cancelled.
        /// </summary>
        private object _source;

        public event EventHandler RequestClose;

        #region Commands

        /// <summary>
        /// Each access builds a new RelayCommand instance.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(param => CancelCommandExecute(), param => CancelCommandCanExecute);
            }
        }

        private void CancelCommandExecute()
        {
            Cancel();
        }

        private bool CancelCommandCanExecute
        {
            get
            {
                return true;
            }
        }

        public RelayCommand MoveNextCommand
        {
            get
            {
                return new RelayCommand(param => MoveNextCommandExecute(), param => MoveNextCommandCanExecute);
            }
        }

        private void MoveNextCommandExecute()
        {
            MoveNext();
        }

        /// <summary>
        /// Next is allowed only with a current page that is valid, is not the last page, and
        /// reports CanGoNext.
        /// </summary>
        private bool MoveNextCommandCanExecute
        {
            get
            {
                if (CurrentPage == null) return false;
                else if ((CurrentPageIndex < Pages.Count - 1) && CurrentPage.IsValid())
                {
                    return CurrentPage?.CanGoNext() ?? true;
                }
                else
                {
                    return false;
                }
            }
        }

        public RelayCommand MovePreviousCommand
        {
            get
            {
                return new RelayCommand(param => MovePreviousCommandExecute(), param => MovePreviousCommandCanExecute);
            }
        }

        private void MovePreviousCommandExecute()
        {
            MovePrevious();
        }

        private bool MovePreviousCommandCanExecute
        {
            get
            {
                // Back is allowed from index 1 onward unless the page returns false from
                // CanGoBack; a null page does not block it.
                return 0 < CurrentPageIndex && CurrentPage?.CanGoBack() != false;
            }
        }

        public RelayCommand FinishCommand
        {
            get
            {
                return new RelayCommand(param => FinishCommandExecute(), param => FinishCommandCanExecute);
            }
        }

        private void FinishCommandExecute()
        {
            Finish();
        }

        private bool FinishCommandCanExecute
        {
            get
            {
                // Finishing needs the current page's CanFinish and also every page to be valid,
                // not only the ones already visited.
                if (CurrentPage != null && !CurrentPage.CanFinish()) return false;

                if (Pages != null && Pages.Count > 0)
                {
                    foreach (WizardPage p in Pages)
                    {
                        if (!p.IsValid()) return false;
                    }
                }
                return true;
            }
        }
        #endregion

        #region Properties

        public object Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }

        public WizardPage CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                // Reassigning the same page does nothing, so that page's OnClose and OnOpen are
                // not called again.
                if (value == _currentPage) return;

                if (_currentPage != null)
                {
                    _currentPage.IsCurrentPage = false;
                    _currentPage.OnClose();
                }

                _currentPage = value;

                if (_currentPage != null)
                {
                    _currentPage.IsCurrentPage = true;
                    _currentPage.OnOpen();
                }

                RaisePropertyChanged("CurrentPage");
                RaisePropertyChanged("IsOnLastPage");
            }
        }

        public int CurrentPageIndex
        {
            get
            {
                // This is −1 when there is no current page.
                return Pages.IndexOf(CurrentPage);
            }
        }

        public ReadOnlyCollection<WizardPage> Pages
        {
            get
            {
                // Returns a new read-only wrapper on every call, so callers cannot add pages
                // except through AddPage.
                return new ReadOnlyCollection<WizardPage>(_pages);
            }
        }

        public bool IsOnLastPage
        {
            get
            {
                // With no pages and no current page, −1 equals 0 − 1, so this is true.
                return CurrentPageIndex == Pages.Count - 1;
            }
        }
        #endregion

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        public Wizard()
        {
            _pages = new Collection<WizardPage>();

            // The first page opens only when the window loads, so pages must be added before that.
            Loaded += (s, e) =>
                {
                    if (Pages.Count > 0) CurrentPage = Pages[0];
                };
        }

        public void AddPage(WizardPage page)
        {
            // Source is copied into the page when it is added, so it has to be set before AddPage
            // for the page to see it.
            page.Source = _source;
            _pages.Add(page);
        }

        private void Cancel()
        {
            // Clearing Source makes OnRequestClose set DialogResult to false; the current page's
            // OnClose is not called.
            _source = null;
            OnRequestClose();
        }
        private void Finish()
        {
            // The page's OnClose runs before the dialog result is set, while CurrentPage still
            // refers to it.
            CurrentPage?.OnClose();
            OnRequestClose();
        }
        private void MoveNext()
        {
            // Relies on MoveNextCommand's guard to keep the index in range.
            CurrentPage = Pages[CurrentPageIndex + 1];
        }
        private void MovePrevious()
        {
            CurrentPage = Pages[CurrentPageIndex - 1];
        }

        protected virtual void OnRequestClose()
        {
            // A non-null Source gives a true result, which is how Finish is told apart from
            // Cancel.
            DialogResult = Source != null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
