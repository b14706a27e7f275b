/*
 * Describes one GROUP BY column with an optional group filter tree that supplies its HAVING
 * condition. The SQL fragment, the in-memory group check and the display text each delegate to
 * that tree when it is set, and fall back to the bare column or to passing otherwise.
 */
namespace DataRabbit
{
    using ESBasic;
    using ESBasic.Emit.ForEntity;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Text;

    [System.Serializable]
    public class Groupby
    {
        private string colName;
        private IGroupFilterTree groupFilter;

        public string ColumnName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.colName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.colName = value;
            }
        }

        public IGroupFilterTree GroupFilterTree
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.groupFilter;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.groupFilter = value;
            }
        }

        /// <summary>
        /// Produces the column name, followed by HAVING and the tree's condition only when a tree
        /// is set and it returns non-null text; nextParaIndex and the parameter list are passed
        /// through so the tree's placeholders continue the caller's numbering.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetGroupbyStatement(IParameterFormatter formatter, ref int nextParaIndex, ref IList<FilterParameterCollection> filterParaColletionList)
        {
            StringBuilder sb = new StringBuilder(string.Format("{0}", this.colName));
            string str;
            if ((this.groupFilter != null) && ((str = this.groupFilter.GetHavingStatement(formatter, ref nextParaIndex, ref filterParaColletionList)) != null))
            {
                sb.Append(" HAVING ");
                sb.Append(str);
            }
            string text = sb.ToString();
            return text;
        }

        /// <summary>
        /// With no group filter every group passes, so a grouping without HAVING keeps all its
        /// groups.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Predicate<TEntity>(List<TEntity> list, IPropertyQuicker<TEntity> propertyQuicker)
        {
            if (this.groupFilter != null)
            {
                return this.groupFilter.Predicate<TEntity>(list, propertyQuicker);
            }
            return true;
        }

        /// <summary>
        /// Same shape as the SQL fragment but uses the tree's readable text, so no parameters are
        /// numbered or collected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            string text;
            StringBuilder sb = new StringBuilder(string.Format("{0}", this.colName));
            string str;
            if ((this.groupFilter != null) && ((str = this.groupFilter.ToString()) != null))
            {
                sb.Append(" HAVING ");
                sb.Append(str);
            }
            text = sb.ToString();
            return text;
        }
    }
}
