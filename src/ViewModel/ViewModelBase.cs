namespace Ixmebex.KnxPanel.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Windows.Threading;
    using Ixmebex.KnxPanel.Properties;

    /// <summary>
    /// Base view model class.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase" /> class.
        /// </summary>
        protected ViewModelBase()
            : this(Dispatcher.CurrentDispatcher)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase" /> class.
        /// </summary>
        /// <param name="dispatcher">Dispatcher to be used.</param>
        protected ViewModelBase(Dispatcher dispatcher)
        {
            this._dispatcher = dispatcher;
        }

        /// <summary>
        /// Gets the dispatcher.
        /// </summary>
        /// <value>The dispatcher.</value>
        protected Dispatcher Dispatcher { get { return this._dispatcher; } }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged([Localizable(false)] string propertyName)
        {
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                // Handlers run directly on the owning thread or when no dispatcher is set; from
                // any other thread the call is marshalled synchronously with Invoke.
                if (this._dispatcher == null || this._dispatcher.CheckAccess())
                    propertyChanged(this, e);
                else
                    this._dispatcher.Invoke(propertyChanged, this, e);
            }
        }

        /// <summary>
        /// Called when a property changed.
        /// </summary>
        /// <param name="selectorExpression">Name of the property.</param>
        protected void OnPropertyChanged<T>(Expression<Func<T>> selectorExpression)
        {
            this.OnPropertyChanged(PropertyNameFromExpression(selectorExpression.Body));
        }

        /// <summary>
        /// Sets the property field value.
        /// </summary>
        /// <param name="field">The field reference.</param>
        /// <param name="value">The value.</param>
        /// <param name="propertyName">Name of the property to used in the property changed notification.</param>
        /// <returns>True if the value has been changed, otherwise false.</returns>
        protected bool SetField<T>(ref T field, T value, [Localizable(false)] string propertyName)
        {
            // Equal values raise no notification and the method returns false.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }
        /// <summary>
        /// Sets the property field value.
        /// </summary>
        /// <param name="field">The field reference.</param>
        /// <param name="value">The value.</param>
        /// <param name="selectorExpression">Name of the property to used in the property changed notification.</param>
        /// <returns>True if the value has been changed, otherwise false.</returns>
        protected bool SetField<T>(ref T field, T value, Expression<Func<T>> selectorExpression)
        {
            return this.SetField(ref field, value, PropertyNameFromExpression(selectorExpression.Body));
        }

        private static string PropertyNameFromExpression(Expression expression)
        {
            // Only a direct member access such as () => this.Name is accepted; any other
            // expression body throws InvalidCastException.
            var memberExpression = (MemberExpression)expression;
            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Drops every subscriber so bound views no longer hold this instance alive.
            this.PropertyChanged = null;
        }
    }
}
