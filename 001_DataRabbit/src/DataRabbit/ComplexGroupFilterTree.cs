/*
 * Combines two group-filter subtrees under one logical operator, forming a binary tree node so
 * nested AND/OR HAVING conditions can be built from simpler ones. Each operation recurses into the
 * left subtree and then the right: building HAVING text, testing a group of entities in memory,
 * producing readable text, and collecting leaf filters. Parameter numbering is passed through both
 * subtrees by reference, so left-side parameters get lower indexes than right-side ones.
 */
namespace DataRabbit
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Text;

    [Serializable]
    public class ComplexGroupFilterTree : IGroupFilterTree
    {
        /// <summary>
        /// Both subtrees are always wrapped in parentheses, whatever their kind, so the operators
        /// inside them cannot bind across this node; the operator text is framed on each side by
        /// the same loaded resource string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetHavingStatement(IParameterFormatter formatter, ref int nextParaIndex, ref IList<FilterParameterCollection> filterParaColletionList)
        {           
            StringBuilder stringBuilder = new StringBuilder("");

            stringBuilder.Append("(");
            // The left subtree runs first and advances nextParaIndex, so the right subtree's
            // placeholders continue numbering after the left's.
            stringBuilder.Append(this.leftTree.GetHavingStatement(formatter, ref nextParaIndex, ref filterParaColletionList));
            stringBuilder.Append(")");
            stringBuilder.Append(ResourceDecoder.LoadResourceString(830));
            stringBuilder.Append(ESBasic.EnumDescription.GetFieldText(this.eLogicType));
            stringBuilder.Append(ResourceDecoder.LoadResourceString(830));
            stringBuilder.Append("(");
            stringBuilder.Append(this.rightTree.GetHavingStatement(formatter, ref nextParaIndex, ref filterParaColletionList));
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Predicate<TEntity>(List<TEntity> list, ESBasic.Emit.ForEntity.IPropertyQuicker<TEntity> propertyQuicker)
        {
            bool leftBool,rightBool;
            // Short-circuits: with And, a false left result returns false without evaluating the
            // right subtree; with Or, a true left result returns true without it.
            if ((!( leftBool = this.leftTree.Predicate( list,  propertyQuicker  )) && this.eLogicType == LogicType.And) || ( leftBool && this.eLogicType == LogicType.Or ))
            {
                return leftBool;
            }
            rightBool = this.rightTree.Predicate( list,  propertyQuicker);
            // Reached only when the left result did not decide the outcome, so the result here
            // equals rightBool for either operator.
            if (this.eLogicType == LogicType.And)
            {
                return leftBool && rightBool;
            }
            return leftBool || rightBool;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            string text;
            bool isValid;
            bool isValid1;
            StringBuilder stringBuilder = new StringBuilder("");
            // Unlike the HAVING text, parentheses go only around subtrees that are not
            // SingleGroupFilterTree; for example, a single filter A joined by And to a compound B
            // OR C gives A AND (B OR C).
            if (isValid = !(this.leftTree is SingleGroupFilterTree))
            {
                stringBuilder.Append("(");
            }
            stringBuilder.Append(string.Format("{0}", this.leftTree.ToString()));
            if (isValid)
            {
                stringBuilder.Append(")");
            }
            // Any LogicType other than And is shown as OR here.
            stringBuilder.Append(this.eLogicType == LogicType.And ? " AND " : " OR ");
            if (isValid1 = !(this.rightTree is SingleGroupFilterTree))
            {
                stringBuilder.Append("(");
            }
            stringBuilder.Append(string.Format("{0}", this.rightTree.ToString()));
            if (isValid1)
            {
                stringBuilder.Append(")");
            }
            text = stringBuilder.ToString();
            return text;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IList<GroupFilter> GetGroupFilterList()
        {
            List<GroupFilter> list = new List<GroupFilter>();
            // Left-tree filters come first, then right-tree ones, and duplicates are kept.
            list.AddRange( this.leftTree.GetGroupFilterList() );
            list.AddRange( this.rightTree.GetGroupFilterList());
            return list;
        }

        private IGroupFilterTree leftTree;
        private IGroupFilterTree rightTree;
        private LogicType eLogicType;

        public ComplexGroupFilterTree(LogicType logicType, IGroupFilterTree leftTree, IGroupFilterTree rightTree)
        {
            this.eLogicType = logicType;
            this.leftTree = leftTree;
            this.rightTree = rightTree;
        }

        public LogicType LogicType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.eLogicType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.eLogicType = value; }
        }

        public bool AllAnd
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // True only when this node and every node below it use And; a single Or anywhere
                // makes it false.
                return this.leftTree.AllAnd && this.rightTree.AllAnd && this.eLogicType == LogicType.And;
            }
        }
        public bool AllOr
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.leftTree.AllOr && this.rightTree.AllOr && this.eLogicType == LogicType.Or;
            }
        }
    }
}
