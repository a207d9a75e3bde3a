/*
 * Runs one HTTP request for a view model through an HttpWorker, showing a progress bar while it
 * runs. StartGetting and StartPosting set the url, pass Request and any timeout to the worker,
 * then hand the response to CallBackDataParse first and CallBackVM second, unless the work was
 * cancelled. When CallBackDataParse returns true, a password-grant token request is posted for the
 * current user, and its static callback stores the new access token and saves the accounts.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using dratania.Models;
using dratania.Models.NetWorker;

namespace dratania.APIs
{
    public class APIWorker : IAPIWorker
    {
        /// <summary>
        /// Shared by all instances: each GetToken call replaces it, and LoginBack reads its Error
        /// state and resets it, so only the latest token request is tracked.
        /// </summary>
        private static GetTokenAPI GET_TOKEN;

        public HttpWorkerRequest Request { get; set; }

        private HttpWorker _netWorker; 
        private PerformanceProgressBar _progressBar;

        /// <summary>
        /// Zero until SetTimeOut is called; only a positive value is copied to the worker, so
        /// SetTimeOut(0) after SetTimeOut(30) leaves 30 on the worker.
        /// </summary>
        private int _timeOutSpan;

        public Action<HttpWorkerResponse> CallBackVM { get; set; }

        /// <summary>
        /// Called without a null check when a response arrives, so it must be set; returning true
        /// starts a token request before CallBackVM runs.
        /// </summary>
        public Func<HttpWorkerResponse, bool> CallBackDataParse { get; set; }

        public PerformanceProgressBar ProgressBar
        {
            set { _progressBar = value; }
        }

        public APIWorker(PerformanceProgressBar progressBar, Action<HttpWorkerResponse> callbackVM, Func<HttpWorkerResponse, bool> callbackDataParse)
        {
            _progressBar = progressBar; 
            CallBackVM = callbackVM;
            CallBackDataParse = callbackDataParse;
            _netWorker = new HttpWorker();
        }

        public void SetTimeOut(int timeSpan)
        {
            _timeOutSpan = timeSpan;
        }

        private void VisibleProgressBar()
        {
            // BeginInvoke queues the change on the UI thread, so this can be called from any
            // thread, but the bar changes later, not on return.
            if (_progressBar != null)
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    _progressBar.Visibility = Visibility.Visible;
                });
        }
        private void CollapsedProgressBar()
        {
            if (_progressBar != null)
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    _progressBar.Visibility = Visibility.Collapsed;
                });
        }

        public void StartGetting(string url)
        {
            _netWorker.Url = url;
            VisibleProgressBar();
            if (!_netWorker.CancelWork)
            {
                if (_timeOutSpan > 0)
                {
                    _netWorker.TimeOutSpan = _timeOutSpan;
                }
                _netWorker.StartWorking(Request,
                     (workerResponse =>
                     {

                         // A cancel made before the response arrives skips both callbacks;
                         // CancelWork has already hidden the bar.
                         if (!_netWorker.CancelWork)
                         {
                             if (CallBackDataParse(workerResponse))
                                 GetToken();

                             // Tested again so that a cancel made during parsing keeps the
                             // view-model callback from running, while the bar is still hidden
                             // below.
                             if (CallBackVM != null && !_netWorker.CancelWork)
                             {
                                 CallBackVM.Invoke(workerResponse);
                             }
                             CollapsedProgressBar();
                         }
                         
                     }));
            }
        }

        public void StartPosting(string url)
        {
            _netWorker.Url = url;
            VisibleProgressBar();
            if (!_netWorker.CancelWork)
            {
                if (_timeOutSpan > 0)
                {
                    _netWorker.TimeOutSpan = _timeOutSpan;
                }
                _netWorker.StartWorking(Request,
                     (workerResponse =>
                     {

                         if (!_netWorker.CancelWork)
                         {
                             if (CallBackDataParse(workerResponse))
                                 GetToken();

                             if (CallBackVM != null && !_netWorker.CancelWork)
                             {
                                 CallBackVM.Invoke(workerResponse);
                             }
                             CollapsedProgressBar();
                         }

                     }));
            }
        }

        /// <summary>
        /// Sets the flag that both Start methods and the response callback test, and hides the bar
        /// at once.
        /// </summary>
        public void CancelWork()
        {
            _netWorker.CancelWork = true;

            CollapsedProgressBar();
        }

        public void ResetWork()
        {
            _netWorker.ResetWork();
        }


        /// <summary>
        /// Each stored value is decoded, null becomes an empty string, and the result is escaped
        /// with Uri.EscapeDataString so characters such as &amp; or = cannot split the form fields.
        /// </summary>
        private static void GetToken()
        {
            GET_TOKEN = new GetTokenAPI(null, LoginBack,
               "https://api.weibo.com/oauth2/access_token");
            string s = "client_id=YOUR_CLIENT_ID" + "&client_secret=" +
                            "YOUR_CLIENT_SECRET" + "&grant_type=password&username=" +
                            Uri.EscapeDataString(Account.Decode(App.Accounts.CurrentUser.Name) ?? string.Empty) + "&password=" +
                            Uri.EscapeDataString(Account.Decode(App.Accounts.CurrentUser.PassWord) ?? string.Empty);
            GET_TOKEN.PostData = s;
            GET_TOKEN.Working_default();
        }


        /// <summary>
        /// Stores the token only when GET_TOKEN's state is Completed and the JSON has an
        /// access_token; for state Error with error code 21325 it shows a message box on the UI
        /// thread. RestState runs in every case.
        /// </summary>
        static void LoginBack(HttpWorkerResponse response)
        {
            response.ResponseStatus = ResponseStatus.Completed;
            if (response.ResponseStatus == ResponseStatus.Completed)
            {
                if (GET_TOKEN.Error.StateCode == APIError.StateAPI.Completed
                    && response.RawAsJobject["access_token"] != null)
                {
                    App.Accounts.CurrentUser.ResetToken(response.RawAsJobject["access_token"].ToString());
                    App.Accounts.Save();
                }
                else if (GET_TOKEN.Error.StateCode == APIError.StateAPI.Error
                         && GET_TOKEN.Error.error_code.Equals("21325"))
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() => MessageBox.Show("登录用户或密码错误"));
                }
                
            }
            if (response.ResponseStatus == ResponseStatus.Error)
            {
                switch (response.ErrorMessage)
                {
                    case "21325":
                        Deployment.Current.Dispatcher.BeginInvoke(() => MessageBox.Show("登录用户或密码错误"));
                        break;
                }

            }
            GET_TOKEN.RestState();
        }
    }
}
