/*
 * Extends WebView with three bindable delegate properties in OneWayToSource mode, so a delegate
 * assigned on the control is pushed to the bound property of its binding context. A view model
 * bound to them can then evaluate JavaScript and get a string back, stop loading, and receive
 * progress reports made of two strings and an int. Each setter skips a value that Object.Equals
 * finds equal to the current one, which for delegates means the same method on the same target.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelsaZa.Controls
{
    public class WebViewer : WebView
    {
        public static BindableProperty CustomEvaluateJavascriptProperty = BindableProperty.Create("CustomEvaluateJavascript", typeof(Func<string, Task<string>>), typeof(WebViewer), null, Xamarin.Forms.BindingMode.OneWayToSource);
        public Func<string, Task<string>> CustomEvaluateJavascript
        {
            get { return (Func<string, Task<string>>)GetValue(CustomEvaluateJavascriptProperty); }
            set
            {
                if (Object.Equals(CustomEvaluateJavascript, value))
                {
                    return;
                }
                SetValue(CustomEvaluateJavascriptProperty, value);
                OnPropertyChanged("CustomEvaluateJavascript");
            }
        }

        public static BindableProperty StopLoadingProperty = BindableProperty.Create("StopLoading", typeof(Action), typeof(WebViewer), null, Xamarin.Forms.BindingMode.OneWayToSource);
        /// <summary>
        /// The stored Action takes no arguments and returns nothing, so whoever calls it gets no
        /// result back about the stop.
        /// </summary>
        public Action StopLoading
        {
            get { return (Action)GetValue(StopLoadingProperty); }
            set
            {
                if (Object.Equals(StopLoading, value))
                {
                    return;
                }
                SetValue(StopLoadingProperty, value);
                OnPropertyChanged("StopLoading");
            }
        }

        public static BindableProperty ProgressChangedProperty = BindableProperty.Create("ProgressChanged", typeof(Action<string, string, int>), typeof(WebViewer), null, Xamarin.Forms.BindingMode.OneWayToSource);
        public Action<string, string, int> ProgressChanged
        {
            get { return (Action<string, string, int>)GetValue(ProgressChangedProperty); }
            set
            {
                if (Object.Equals(ProgressChanged, value))
                {
                    return;
                }
                SetValue(ProgressChangedProperty, value);
                OnPropertyChanged("ProgressChanged");
            }
        }
    }    
}
