// Stand-in for Xamarin.Forms: Device, OnPlatform, Command, DependencyService.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string macOS = "macOS";
        public const string GTK = "GTK";
        public const string Tizen = "Tizen";
        public const string WPF = "WPF";

        public static string RuntimePlatform { get; set; } = Android;
        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;
        public static bool IsInvokeRequired => MainThreadContext.Current != null && !MainThreadContext.Current.IsOnThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            var ctx = MainThreadContext.Current;
            if (ctx == null) action();
            else ctx.Post(_ => action(), null);
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var tcs = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(() => { try { action(); tcs.SetResult(true); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(() => { try { tcs.SetResult(func()); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            var tcs = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(async () => { try { await funcTask(); tcs.SetResult(true); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        // Calls callback on the main thread every interval while it returns true.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public static void OpenUri(Uri uri) => PlatformHost.OpenUri?.Invoke(uri);

        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => GetNamedSize(size, targetElementType);
        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return targetElementType == typeof(Button) ? 14 : 14;
            }
        }
    }

    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }

    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        T android, ios, winPhone; bool hasAndroid, hasIos, hasWinPhone;
        public IList<On> Platforms { get; } = new List<On>();
        public T Default { get; set; }
        public T Android { get => android; set { android = value; hasAndroid = true; } }
        public T iOS { get => ios; set { ios = value; hasIos = true; } }
        public T WinPhone { get => winPhone; set { winPhone = value; hasWinPhone = true; } }

        public T Value
        {
            get
            {
                var p = Device.RuntimePlatform;
                foreach (var on in Platforms)
                    if (on.Platform != null && on.Platform.Contains(p))
                        return on.Value is T t ? t : (T)BindingExpression.ConvertTo(on.Value, typeof(T), Default);
                if (p == Device.Android && hasAndroid) return android;
                if (p == Device.iOS && hasIos) return ios;
                if (p == Device.UWP && hasWinPhone) return winPhone;
                return Default;
            }
        }

        public static implicit operator T(OnPlatform<T> onPlatform) => onPlatform.Value;
    }

    [ContentProperty("Value")]
    public class On
    {
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action<object> execute) { this.execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { this.canExecute = canExecute; }
        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute()) { }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);
        public void Execute(object parameter) => execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute(Cast(o))) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o))) { }
        static T Cast(object o) => o is T t ? t : (T)BindingExpression.ConvertTo(o, typeof(T), default(T));
    }

    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    public static class DependencyService
    {
        static readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<T>() where T : class => Register<T, T>();
        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (factories) { factories[typeof(T)] = () => Activator.CreateInstance(typeof(TImpl)); instances.Remove(typeof(T)); }
        }
        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (factories) { factories[typeof(T)] = () => instance; instances[typeof(T)] = instance; }
        }

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (factories)
            {
                if (!factories.TryGetValue(typeof(T), out var f)) return null;
                if (fetchTarget == DependencyFetchTarget.NewInstance) return (T)f();
                if (!instances.TryGetValue(typeof(T), out var o)) instances[typeof(T)] = o = f();
                return (T)o;
            }
        }
    }
}
