/*
 * Converts a list into a DataTable with one column per public property of T and one row per item,
 * in list order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace VelriZa.Helpers
{
	public static class clsCollectionConversions
	{
		public static DataTable ListToDataTable<T>(this IList<T> data)
		{
			DataTable tbl = null;
			PropertyDescriptorCollection props = null;
			PropertyDescriptor pdCurrent = null;
			object[] objRow = null;

			try
			{
				if (data != null)
				{
					props = TypeDescriptor.GetProperties(typeof(T));
					tbl = new DataTable();

					for (int i = 0; i < props.Count; i++)
					{
						pdCurrent = props[i];
						// DataTable columns cannot be Nullable<T>, so an int? property becomes an
						// int column.
						tbl.Columns.Add(pdCurrent.Name, Nullable.GetUnderlyingType(pdCurrent.PropertyType) ?? pdCurrent.PropertyType);
					} // for loop

					objRow = new object[props.Count];

					foreach (T item in data)
					{
						for (int i = 0; i < objRow.Length; i++)
						{
							objRow[i] = props[i].GetValue(item);
						} // inner for

						tbl.Rows.Add(objRow);
					} // foreach
				} // if
				else
				{
					// A null list throws; an empty list yields the columns and no rows.
					throw new ArgumentException("Parameter is null");
				} // else
			}
			catch (Exception ex)
			{
				throw;
			}

			return tbl;
		}
	}
}
