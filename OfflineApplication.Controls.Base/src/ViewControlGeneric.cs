/*
 * Binds a WinForms control to one typed document and keeps its display in step with it.
 * SetDocumentObject moves the Changed subscription to the new document. Both that call and each
 * Changed notification end in the abstract UpdateControls, which subclasses implement. Once the
 * window handle exists, the update runs through Invoke on the handle's thread; before then it runs
 * directly.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using OfflineApplication.Business.Model;

namespace OfflineApplication.Controls.Base
{
    /// <summary>
    /// Представляет базовый класс управляющего элемента интерфейса.
    /// </summary>
    /// <typeparam name="TDocumentObject">Тип документа.</typeparam>
    public abstract class ViewControlGeneric<TDocumentObject> : ViewControlBase, IViewControl<TDocumentObject>
        where TDocumentObject : class, IDocumentObject
    {
        #region Delegates

        // ReSharper disable once InconsistentNaming
        private delegate void UpdateControlsDelegate();

        #endregion

        #region Fields

        /// <summary>
        /// Ссылка на целевой документ.
        /// </summary>
        private TDocumentObject _documentObject;

        #endregion

        #region Properties

        /// <summary>
        /// Возвращает целевой документ.
        /// </summary>
        public TDocumentObject DocumentObject
        {
            [DebuggerStepThrough]
            get { return _documentObject; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Задает целевой документ.
        /// </summary>
        /// <param name="documentObject">Новый документ.</param>
        public override void SetDocumentObject(IDocumentObject documentObject)
        {
            // Unsubscribing from the old document first stops its later changes from refreshing
            // this control.
            if (_documentObject != null)
            {
                _documentObject.Changed -= DocumentObject_Changed;
            }
            // The as cast turns a document of another type into null, so the control then holds no
            // document instead of throwing.
            _documentObject = documentObject as TDocumentObject;
            if (_documentObject != null)
            {
                _documentObject.Changed += DocumentObject_Changed;
                // With no document, Name keeps its previous value.
                this.Name = this.DocumentObject.ToString();
            }

            // Invoke needs a created handle; before one exists there is no window yet, so a direct
            // call is made.
            if (this.IsHandleCreated)
            {
                this.Invoke(new UpdateControlsDelegate(UpdateControls));
            }
            else
            {
                UpdateControls();
            }
        }

        /// <summary>
        /// Follows the same Invoke-or-direct path as SetDocumentObject, so updates run on the
        /// handle's thread whichever thread raises Changed.
        /// </summary>
        private void DocumentObject_Changed(object sender, DocumentObjectChangedEventArgs e)
        {
            if (this.IsHandleCreated)
            {
                this.Invoke(new UpdateControlsDelegate(UpdateControls));
            }
            else
            {
                UpdateControls();
            }
        }

        /// <summary>
        /// Обновляет состояние управляющих элементов.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Это не события.")]
        protected abstract void UpdateControls();

        #endregion
    }
}
