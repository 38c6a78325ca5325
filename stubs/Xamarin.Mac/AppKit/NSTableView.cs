// Stands in for Xamarin.Mac's AppKit table and outline views: shown in a window (or reloaded there), a table asks
// its data source for the rows and its delegate for each row's view, as the host's view-based tables do; the row
// views stand in the table.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
	public class NSTableColumn : NSObject
	{
		public NSTableColumn() { }
		public NSTableColumn(string identifier) { Identifier = identifier; }
		public string Identifier { get; set; }
	}

	public class NSTableViewDataSource : NSObject
	{
		public virtual nint GetRowCount(NSTableView tableView) => 0;
		public virtual NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
	}

	public class NSTableViewDelegate : NSObject
	{
		public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
		public virtual nfloat GetRowHeight(NSTableView tableView, nint row) => 17;
		public virtual bool ShouldSelectRow(NSTableView tableView, nint row) => true;
		public virtual bool SelectionShouldChange(NSTableView tableView) => true;
		public virtual NSIndexSet GetSelectionIndexes(NSTableView tableView, NSIndexSet proposedSelectionIndexes) => proposedSelectionIndexes;
	}

	public class NSTableView : NSControl
	{
		NSTableViewDataSource dataSource;
		NSTableViewDelegate tableDelegate;

		public NSTableView() { }
		public NSTableView(IntPtr handle) : base(handle) { }
		public NSTableView(NSCoder coder) : base(coder) { }

		/// <summary>
		/// This is always the one fixed column made with the table, unlike AppKit, which lists the
		/// columns the table was given.
		/// </summary>
		public NSTableColumn[] TableColumns() => new[] { Column };

		internal NSTableColumn Column { get; } = new NSTableColumn("Column");

		public List<NSView> RowViews { get; } = new List<NSView>();

		public NSTableViewDataSource DataSource { get => dataSource; set { dataSource = value; ReloadIfVisible(); } }

		public NSTableViewDelegate Delegate { get => tableDelegate; set { tableDelegate = value; ReloadIfVisible(); } }

		public virtual void ReloadData()
		{
			ClearRows();
			if (DataSource == null || Delegate == null)
			{
				return;
			}
			// Every row's view is asked for and added at once, unlike AppKit, which asks only for
			// the rows it shows.
			var count = DataSource.GetRowCount(this);
			for (nint row = 0; row < count; row++)
			{
				// The height the delegate returns is dropped; AppKit lays out rows by it.
				Delegate.GetRowHeight(this, row);
				AddRow(Delegate.GetViewForItem(this, Column, row));
			}
		}

		protected void ClearRows()
		{
			foreach (var view in RowViews.Where(v => v?.Superview == this))
			{
				view.RemoveFromSuperview();
			}
			RowViews.Clear();
		}

		protected void AddRow(NSView view)
		{
			RowViews.Add(view);
			if (view != null)
			{
				AddSubview(view);
			}
		}

		internal override void Display()
		{
			ReloadData();
			base.Display();
		}

		protected void ReloadIfVisible()
		{
			if (Window != null && Window.IsVisible)
			{
				ReloadData();
			}
		}
	}

	public class NSOutlineViewDataSource : NSObject
	{
		public NSOutlineViewDataSource() { }
		protected NSOutlineViewDataSource(IntPtr handle) : base(handle) { }

		public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item) => 0;
		public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item) => null;
		public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item) => false;
	}

	public class NSOutlineViewDelegate : NSObject
	{
		public virtual NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;
		public virtual nfloat GetRowHeight(NSOutlineView outlineView, NSObject item) => 17;
		public virtual bool ShouldSelectItem(NSOutlineView outlineView, NSObject item) => true;
		public virtual bool SelectionShouldChange(NSOutlineView outlineView) => true;
	}

	// An outline view shows its items expanded, as if the user had opened each.
	public class NSOutlineView : NSTableView
	{
		NSOutlineViewDataSource outlineDataSource;
		NSOutlineViewDelegate outlineDelegate;

		public NSOutlineView() { }
		public NSOutlineView(IntPtr handle) : base(handle) { }
		public NSOutlineView(NSCoder coder) : base(coder) { }

		public new NSOutlineViewDataSource DataSource { get => outlineDataSource; set { outlineDataSource = value; ReloadIfVisible(); } }

		public new NSOutlineViewDelegate Delegate { get => outlineDelegate; set { outlineDelegate = value; ReloadIfVisible(); } }

		public override void ReloadData()
		{
			ClearRows();
			if (DataSource != null && Delegate != null)
			{
				AddRows(null);
			}
		}

		void AddRows(NSObject parent)
		{
			var count = DataSource.GetChildrenCount(this, parent);
			for (nint i = 0; i < count; i++)
			{
				var item = DataSource.GetChild(this, i, parent);
				Delegate.GetRowHeight(this, item);
				AddRow(Delegate.GetView(this, Column, item));
				if (DataSource.ItemExpandable(this, item))
				{
					AddRows(item);
				}
			}
		}
	}
}
