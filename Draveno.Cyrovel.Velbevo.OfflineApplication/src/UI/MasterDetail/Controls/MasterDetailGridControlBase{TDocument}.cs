using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
	/// <summary>
	/// Базовый класс для элементов интерфейса MasterDetailGridControl
	/// </summary>
	/// <typeparam name="TDocument">Отображаемый в гриде тип документа</typeparam>
	public abstract partial class MasterDetailGridControlBase<TDocument> : UserControl, IMasterDetailView where TDocument : class, IDocumentObject
	{
		#region Пользовательские методы и свойства

		/// <summary>
		/// Таблица, в которую выгружаются объекты
		/// </summary>
		private readonly DataTable _table = new DataTable( "documents" );

		/// <summary>
		/// Заголовок колонки выделения с чекбоксом
		/// </summary>
		private readonly CheckBoxDataGridHeaderCell _customHeader = new CheckBoxDataGridHeaderCell();

		/// <summary>
		/// Описание колонок таблицы
		/// </summary>
		/// <returns></returns>
		protected abstract DataColumn[] getDataColumns();

		/// <summary>
		/// Требуется ли отмечать строки грида чекбоксами
		/// </summary>
		protected abstract bool gridRequiresCheckBoxSelect();

		/// <summary>
		/// Значения колонок таблицы для заданного объекта
		/// </summary>
		/// <returns></returns>
		protected abstract object[] getDocumentColumnValues( TDocument document );

		/// <summary>
		/// Выражение сортировки, применяемое при обновлении грида
		/// </summary>
		/// <returns></returns>
		protected abstract string getSortExpression();

		/// <summary>
		/// Возвращает criteria для загрузки грида
		/// </summary>
		/// <returns></returns>
		protected abstract NHibernate.ICriteria getObjectTypeCriteria();

		/// <summary>
		/// Установка параметров грида
		/// </summary>
		protected void setupDataGridView()
		{
			dataGridView.AutoGenerateColumns = false;

            // Таблица может отображать документы разных типов.
            // В зависимости от типа надо запрещать или отображать колонку выделения
            if (!gridRequiresCheckBoxSelect())
            {
                // When checkbox ticking is not needed, the column is both hidden and read-only, so
                // no tick can be set from the grid.
                IsSelectedColumn.ReadOnly = true;
                IsSelectedColumn.Visible = false;
            }
            else
            {
                // Column 0 is the IsSelected checkbox column added by the designer; its header is
                // replaced with one that can tick or clear all rows.
                dataGridView.Columns[0].HeaderCell = _customHeader;
                dataGridView.Columns[0].HeaderCell.ToolTipText = "Выделить все/снять выделение";
            }


			DataColumn[] dataColumns = getDataColumns();
			// Устанавливаем столбцы грида
			for( int i = 0; i < dataColumns.Length; i++ )
			{
				DataGridViewColumn col;
				// Если колонка имеет тип иконки - то отображаем иконку
				if( dataColumns[i].DataType == typeof( Icon ) )
				{
					DataGridViewImageColumn dataGridViewImageColumn = new DataGridViewImageColumn( true );
					dataGridViewImageColumn.Width = 20;
					dataGridViewImageColumn.MinimumWidth = 20;
					dataGridViewImageColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
					col = dataGridViewImageColumn;
				}
				// В остальных случаях - простой текст
				else
				{
					col = new DataGridViewTextBoxColumn();
				}
				col.Name = dataColumns[i].Caption;
				col.DataPropertyName = dataColumns[i].ColumnName;
				col.ReadOnly = true;
				dataGridView.Columns.Add( col );
			}


			// The first two table columns must be "document" and "IsSelected" in this order,
			// because reloadGrid fills rows by position with the document at 0 and the tick at 1.
			_table.Columns.Add( new DataColumn( "document", typeof( TDocument ) ) );
			_table.Columns.Add( new DataColumn( "IsSelected", typeof( bool ) ) );
			_table.Columns.AddRange( dataColumns );
			// Adding the table to components makes Dispose release it together with the control.
			components.Add( _table );
			bindingSource.DataSource = _table;
			
			#region События coхраним при инициализации
			
			dataGridView.CellDoubleClick += new DataGridViewCellEventHandler( onDataGridViewCellDoubleClick );
			
			#endregion

		}

		/// <summary>
		/// Вызывается при двойном щелчке по активной ячейке
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void onDataGridViewCellDoubleClick( object sender, DataGridViewCellEventArgs e )
		{
			// Двойной щелчок по заголовку - не обрабатываем
			if( e.RowIndex < 0 )
				return;

			// Не выполняем действие, если оно недоступно
			if( DefaultAction == null || !DefaultAction.CanDo )
				return;

			DefaultAction.Do();
		}

		/// <summary>
		/// Добавить действие с отображением в меню этого элемента интерфейса
		/// </summary>
		/// <param name="action"></param>
		protected void addMenuActionToOperations( IApplicationAction action )
		{
			dataGridToolstrip.Items.Add( new BaseMenuItem( action ) );
		}

		/// <summary>
		/// Добавить разделитель с отображением в меню этого элемента интерфейса
		/// </summary>
		protected void addMenuSeparatorToOperations()
		{
			dataGridToolstrip.Items.Add( new ToolStripSeparator() );
		}

		/// <summary>
		/// Тулстрип уровня выполнения операций
		/// </summary>
		protected ContextMenuStrip dataGridToolstrip
		{
			get { return contextMenuStrip; }
		}



		/// <summary>
		/// Перезагрузить грид
		/// </summary>
		private void reloadGrid()
		{
			// Выделенные объекты до обновления грида
			IList<IDocumentObject> lastSelectedObjects = Program.GetSelectedObjects( SelectedObjectLayer.MasterDetail );
            List<IDocumentObject> newSelectedObjects = new List<IDocumentObject>();

			// Изменим выделение
			onSelectedItemsChanged( new MasterSelectedItemsChangedEventArgs( new List<IDocumentObject>() ) );

			// Подгружаем данные
			bindingSource.SuspendBinding();
			_table.Rows.Clear();
			_objects = (Filter == null
							? getObjectTypeCriteria()
							: Filter.FillCriteriaWithFilters( getObjectTypeCriteria() )).List<TDocument>();

			foreach( TDocument d in _objects )
			{
                // Ticks are kept only for objects still returned by the query; this relies on
                // Contains matching reloaded objects to the earlier ones.
                if (lastSelectedObjects.Contains(d))
                    newSelectedObjects.Add(d);

                object[] docColumnValues = getDocumentColumnValues(d);
                object[] rowValues = new object[docColumnValues.Length + 2];
                rowValues[0] = d;
                rowValues[1] = lastSelectedObjects.Contains(d);
                docColumnValues.CopyTo(rowValues, 2);
                _table.Rows.Add(rowValues);                
			}
			string sortExpression = getSortExpression();
			// The default sort is applied only when no sort is set yet, so a sort the user picked
			// survives a reload.
			if( !string.IsNullOrEmpty( sortExpression ) && string.IsNullOrEmpty( bindingSource.Sort ) )
			{
				bindingSource.Sort = sortExpression;
			}
			bindingSource.ResumeBinding();

			if( dataGridView.Rows.Count > 0 )
			{
				// If the first row is already selected, setting Selected again may not raise
				// SelectionChanged, so the row change is raised here by hand.
				if( dataGridView.Rows[0].Selected )
				{
					TDocument removeSoonObj = getSelectedDocument();
					onSelectedRowChanged( new MasterSelectedRowChangedEventArgs( removeSoonObj ) );
				}

				dataGridView.Rows[0].Selected = true;
			}
			else
			{
				// An empty grid still reports a null row, so detail views clear themselves.
				onSelectedRowChanged( new MasterSelectedRowChangedEventArgs( null ) );
			}

            Program.SetSelectedObjects(SelectedObjectLayer.MasterDetail, newSelectedObjects.ToArray());
		}

		#endregion

		/// <summary>
		/// Отображаемые объекты
		/// </summary>
		private IList<TDocument> _objects = null;

		/// <summary>
		/// Конструктор
		/// </summary>
		protected MasterDetailGridControlBase()
		{
			InitializeComponent();

			ToolbarActions = new Dictionary<string, IApplicationAction>();
			MenuActions = new Dictionary<string, MenuItemDescription>();
			DetailsList = new List<IDetailView>();
		}

		#region IMasterDetailView Members

		/// <summary>
		/// Управляющий элемент
		/// </summary>
		public Control MasterControl
		{
			get { return this; }
		}

		/// <summary>
		/// Фильтр для коллекции
		/// </summary>
		public IFilter Filter { get; protected set; }

		/// <summary>
		/// Отображаемая коллекция
		/// </summary>
		public System.Collections.IList Objects
		{
			get { return (System.Collections.IList)_objects; }
		}

		/// <summary>
		/// Подчиненные элементы интерфейса
		/// </summary>
		protected IList<IDetailView> DetailsList { get; set; }

		/// <summary>
		/// Подчиненные элементы интерфейса
		/// </summary>
		public IEnumerable<IDetailView> Details
		{
			get { return DetailsList; }
		}

		/// <summary>
		/// Действия с отображением в тулбаре
		/// </summary>
		public IDictionary<string, IApplicationAction> ToolbarActions { get; protected set; }

		/// <summary>
		/// Действия с отображением в меню
		/// </summary>
		public IDictionary<string, MenuItemDescription> MenuActions { get; protected set; }

		/// <summary>
		/// Устанавливает выбранный объект
		/// </summary>
		/// <param name="document">Объект</param>
		/// <returns>Удалось ли выбрать объект</returns>
		public bool SetSelectedObject( IDocumentObject document )
		{
			TDocument obj = document as TDocument;

			// A document of another type, or one not in the loaded list, is refused without
			// scanning the rows.
			if ((obj == null) || (Objects == null) || (!Objects.Contains(obj)))
				return false;

			foreach (DataGridViewRow row in dataGridView.Rows)
			{
				// Rows are matched by reference to the stored document, not by value equality.
				if (((DataRowView)row.DataBoundItem).Row["document"] == document)
				{
					row.Cells[1].Selected = true;
					row.Selected = true;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Событие выбора объекта
		/// </summary>
		public event EventHandler<MasterSelectedRowChangedEventArgs> SelectedRowChanged;

		/// <summary>
		/// Событие изменения отмеченных объектов
		/// </summary>
		public event EventHandler<MasterSelectedItemsChangedEventArgs> SelectedItemsChanged;

		/// <summary>
		/// Обновить отображение
		/// </summary>
		public void RefreshCollectionView()
		{
			// Запомнить то, что сейчас выделено в списке
			TDocument lastFocusedObject = getSelectedDocument();

			// Перезагрузить список отчетов
			reloadGrid();
			
			// Восстановить выделение в списке
			SetSelectedObject( lastFocusedObject );
		}

		#endregion

		/// <summary>
		/// Действие, вызываемое по двойному щелчку мыши
		/// </summary>
		protected IApplicationAction DefaultAction { get; set; }

		/// <summary>
		/// Вызывает событие SelectedRowChanged
		/// </summary>
		/// <param name="args">Параметры</param>
		protected void onSelectedRowChanged( MasterSelectedRowChangedEventArgs args )
		{
			if( SelectedRowChanged != null ) { SelectedRowChanged( this, args ); }
		}

		/// <summary>
		/// Вызывает событие SelectedItemsChanged
		/// </summary>
		/// <param name="args">Параметры</param>
		protected void onSelectedItemsChanged( MasterSelectedItemsChangedEventArgs args )
		{
			if( SelectedItemsChanged != null ) { SelectedItemsChanged( this, args ); }
		}

		#region Обработчики событий грида

		/// <summary>
		/// Вызывается при изменении активной строки в гриде
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void onDataGridViewSelectionChanged( object sender, EventArgs e )
		{
			// Skipped during reload; reloadGrid raises the row change itself once binding resumes.
			if( bindingSource.IsBindingSuspended )
				return;

			TDocument fromDoc = getSelectedDocument();

			onSelectedRowChanged( new MasterSelectedRowChangedEventArgs( fromDoc ) );
		}

		/// <summary>
		/// Возвращает выбранный документ
		/// </summary>
		/// <returns></returns>
		private TDocument getSelectedDocument()
		{
			if( dataGridView.SelectedRows.Count == 0 )
				return null;

			DataRowView row = dataGridView.SelectedRows[0].DataBoundItem as DataRowView;
			if( row == null )
			{
				return null;
			}
			return (TDocument)row.Row["document"];
		}

		/// <summary>
		/// Вызывается при изменении значения активной ячейки
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void onDataGridViewCellValueChanged( object sender, DataGridViewCellEventArgs e )
		{
			if( e.RowIndex < 0 )
				return;

			List<IDocumentObject> selectedObjects = new List<IDocumentObject>();

            // The whole ticked set is rebuilt from the table each time, so listeners always get
            // the full list rather than a change.
            foreach (DataRow dataRow in _table.Rows)
            {
                if ((bool)(dataRow["IsSelected"]))
                    selectedObjects.Add((TDocument)dataRow["document"]);
            }

			onSelectedItemsChanged( new MasterSelectedItemsChangedEventArgs( selectedObjects ) );
		}

		/// <summary>
		/// Вызывается при изменении значения активной ячейки чекбокса
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void onDataGridViewCurrentCellDirtyStateChanged( object sender, EventArgs e )
		{
			// Commits the checkbox at once; otherwise CellValueChanged would fire only after focus
			// leaves the cell.
			dataGridView.CommitEdit( DataGridViewDataErrorContexts.Commit );
		}

        #endregion

        #region Обработчик событий контекстного меню, а точнее реализация правого клика, так как клик не Select строку
        /// <summary>
        /// Обработка правого клика - выделяем строку
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void dataGridView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right click does not select a row by itself, so the row under the cursor is
                // selected first and the context menu acts on it; a click outside rows clears the
                // selection.
                DataGridView.HitTestInfo hittestinfo = dataGridView.HitTest(e.X, e.Y);
                if (hittestinfo.RowIndex >= 0)
                {
                    dataGridView.Rows[hittestinfo.RowIndex].Selected = true;
                }
                else
                {
                    dataGridView.ClearSelection();
                }
            }
        }
        #endregion

        #region Выделение и снятие всех элементов

        /// <summary>
        /// При клике по заголовку колонки чекбоксов отмечаем или снимаем отметку у всех строк
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void dataGridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex == 0 && gridRequiresCheckBoxSelect())
            {
                // Завершаем текущее редактирование ячейки
                dataGridView.EndEdit();
                for (int i = 0; i < dataGridView.Rows.Count; i++)
                {
                    dataGridView.Rows[i].Cells[0].Value = _customHeader.CheckAll;
                }

            }
        }

        void dataGridView_ColumnHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
        }
        #endregion
    }
}
