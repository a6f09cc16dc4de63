// Stands in for the WMM.Tapioca XBRL library, which no registry serves (see README.md).
using System;
using System.Collections.Generic;

namespace WMM.Tapioca
{
    /// <summary>
    /// A view that shows the library's status messages.
    /// </summary>
    public interface IView
    {
        void ModelChange(object sender, ModelChangeEventArgs e);
    }

    public class ModelChangeEventArgs : EventArgs
    {
        public ModelChangeEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// Hands the library's status texts to the registered views.
    /// </summary>
    public class Controller
    {
        private static readonly Controller instance = new Controller();
        private readonly List<IView> views = new List<IView>();

        public static Controller Instance
        {
            get { return instance; }
        }

        public void RegisterView(IView view)
        {
            lock (views)
            {
                views.Add(view);
            }
        }

        public void UnregisterView(IView view)
        {
            lock (views)
            {
                views.Remove(view);
            }
        }

        public void SetStatus(string message)
        {
            IView[] current;
            lock (views)
            {
                current = views.ToArray();
            }
            foreach (IView view in current)
            {
                view.ModelChange(this, new ModelChangeEventArgs(message));
            }
        }
    }
}
