// Stand-in for Xamarin.Forms: Device, Command, DependencyService.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public static class Device
    {
        /// <summary>
        /// With no main-thread context, the action runs at once on the caller's thread.
        /// Xamarin.Forms queues it for the UI thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            var ctx = MainThreadContext.Current;
            if (ctx == null) action();
            else ctx.Post(_ => action(), null);
        }

        public static void OpenUri(Uri uri) => PlatformHost.OpenUri?.Invoke(uri);

        /// <summary>
        /// Fixed sizes, ignoring platform and target type.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;

        public Command(Action<object> execute) { this.execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute(parameter);
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (factories) { factories[typeof(T)] = () => instance; instances[typeof(T)] = instance; }
        }

        public static T Get<T>() where T : class
        {
            lock (factories)
            {
                if (!factories.TryGetValue(typeof(T), out var f)) return null;
                if (!instances.TryGetValue(typeof(T), out var o)) instances[typeof(T)] = o = f();
                return (T)o;
            }
        }
    }
}
