using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;

namespace LorveTix.Windows
{
    public static class CrossThreadFunction
    {
        private static readonly FieldInfo dispatcher_field = typeof(DispatcherObject).GetField("_dispatcher", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Hands a document built on a worker thread (whose thread has no running dispatcher any
        /// more) to the current thread: the document, its elements and the unfrozen values set on
        /// them are re-tied to this thread's dispatcher, so the same object can be shown here.
        /// </summary>
        public static void AttachToCurrentThread(FlowDocument document)
        {
            Attach(document);
        }

        private static void Attach(DispatcherObject item)
        {
            if (item == null || item.Dispatcher == null || item.CheckAccess()) return;

            dispatcher_field.SetValue(item, Dispatcher.CurrentDispatcher);

            DependencyObject element = item as DependencyObject;
            if (element == null) return;

            LocalValueEnumerator values = element.GetLocalValueEnumerator();
            while (values.MoveNext())
                Attach(values.Current.Value as DispatcherObject);

            foreach (object child in LogicalTreeHelper.GetChildren(element))
                Attach(child as DispatcherObject);
        }
    }
}
