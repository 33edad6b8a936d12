namespace evdaro.Application.Reports
{
	using combit.ListLabel23;
	using combit.ListLabel23.Dom;
	using System;
	using System.Linq;

	/// <summary>
	/// The parts of the report base that set up every report the same way and copy table templates
	/// between report projects.
	/// </summary>
	public abstract partial class ListLabel
	{
		/// <summary>
		/// Override to stop Initialize before the report engine is set up.
		/// </summary>
		protected virtual bool CancelInitialize()
		{
			return false;
		}

		/// <summary>
		/// Variables every report can print, beside the subclass's own.
		/// </summary>
		private void AddStandardVariables(VariableCollection variables)
		{
			variables.Add("ApplicationName", this.ApplicationName);
			variables.Add("Title", this.Title);
			variables.Add("PrintDate", DateTime.Now);
		}

		private static void CopyTemplate(object target, SubItemBase source)
		{
			((SubItemBase)target).Name = source.Name;
		}

		private static T GetFirstOrDefaultObject<T>(ProjectList project, Func<T, bool> predicate) where T : ObjectBase
		{
			var objects = project.Objects.OfType<T>();
			return predicate == null ? objects.FirstOrDefault() : objects.FirstOrDefault(predicate);
		}
	}
}
