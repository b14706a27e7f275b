/*
 * Joins two child IFilterTree nodes with a logical And or Or to form one node of a filter tree.
 * Every operation visits the left child before the right one. As a result, SQL text, parameter
 * numbering, in-memory evaluation and the leaf list all follow left-to-right order. The SQL path
 * passes one parameter counter and one parameter-collection list by reference through both
 * children, so nested nodes share a single numbering sequence.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using ESBasic;

 
namespace DataRabbit
{
    /// <summary>
    /// 复杂过滤树。
    /// </summary>
    [Serializable]
    public class ComplexFilterTree : IFilterTree
    {
        /// <summary>
        /// ToString and Predicate treat any value other than And as Or.
        /// </summary>
        private LogicType logicType;
        private IFilterTree leftChild;
        private IFilterTree rightChild;

        public ComplexFilterTree(LogicType logicType, IFilterTree leftChild, IFilterTree rightChild)
        {
            this.logicType = logicType;
            this.leftChild = leftChild;
            this.rightChild = rightChild;
        }
        /// <summary>
        /// 逻辑运算符
        /// </summary>
        public LogicType LogicType{
            get { return this.logicType; }
            set { this.logicType = value;}
        }

        /// <summary>
        /// 仅包含逻辑与
        /// </summary>
        public bool AllAnd
        {
            // Both subtrees must also report AllAnd, so a single Or node at any depth makes this
            // false.
            get { return this.leftChild.AllAnd && this.rightChild.AllAnd && this.logicType == LogicType.And; }
        }

        /// <summary>
        /// 仅包含逻辑或
        /// </summary>
        public bool AllOr
        {
            get { return this.leftChild.AllOr && this.rightChild.AllOr && this.logicType == LogicType.Or; }
        }
    
        public override string ToString()
        {
            StringBuilder expression = new StringBuilder("");
            // Leaf children (SingleFilterTree) print bare and nested nodes get parentheses. For
            // example, a leaf on the left and a complex node on the right give the left text, the
            // operator text, then the right text in parentheses.
            if (!(this.leftChild is SingleFilterTree))
            {
                expression.Append("(");
            }
            expression.Append(string.Format(Resource.BooleanExpression_Left, this.leftChild.ToString()));
            if (!(this.leftChild is SingleFilterTree))
            {
                expression.Append(")");
            }

            expression.Append(this.logicType == LogicType.And ? Resource.BooleanExpression_And : Resource.BooleanExpression_Or);
            if (!(this.rightChild is SingleFilterTree))
            {
                expression.Append("(");
            }
            expression.Append(string.Format(Resource.BooleanExpression_Left, this.rightChild.ToString()));
            if (!(this.rightChild is SingleFilterTree))
            {
                expression.Append(")");
            }
            return expression.ToString();
        }

        /// <summary>
        /// GetBooleanExpression(IParameterFormatter formatter)
        /// </summary>
        public string GetBooleanExpression(IParameterFormatter formatter, ref int nextParaIndex, ref IList<FilterParameterCollection> filterParaColletionList)
        {       
            // Unlike ToString, this always wraps both children in parentheses, so precedence in
            // the generated condition never depends on what the children contain; the operator
            // word is the enum's description text.
            StringBuilder expression = new StringBuilder("");
            expression.Append("(");
            // The left child must run first because it takes indexes from nextParaIndex before the
            // right. The right child then continues from whatever value the left one left behind.
            expression.Append(this.leftChild.GetBooleanExpression(formatter, ref nextParaIndex, ref filterParaColletionList));
            expression.Append(") ");
            expression.Append(EnumDescription.GetFieldText(this.logicType)); 
            expression.Append(" (");
            expression.Append(this.rightChild.GetBooleanExpression(formatter, ref nextParaIndex, ref filterParaColletionList));
            expression.Append(")");
            return expression.ToString();
        }

        /// <summary>
        /// 用数据对象测试过滤器的谓词
        /// </summary>
        public bool Predicate<TEntity>(TEntity obj, ESBasic.Emit.ForEntity.IPropertyQuicker<TEntity> propertyQuicker)
        {
            // Short-circuits like && and ||: an And with a false left side, or an Or with a true
            // left side, returns without evaluating the right child.
            bool leftValue = this.leftChild.Predicate<TEntity>(obj,propertyQuicker);
            if (!leftValue && this.logicType == LogicType.And)
            {
                return false;
            }
            else if (leftValue && this.logicType == LogicType.Or)
            {
                return true;
            }
            bool rightValue = this.rightChild.Predicate<TEntity>(obj, propertyQuicker);
            if (this.logicType == LogicType.And)
            {
                return leftValue && rightValue;
            }
            else
            {
                return leftValue || rightValue;
            }
        }

        /// <summary>
        /// 取过滤器中所有的叶节点，必须从左往右顺次排列
        /// </summary>
        public IList<Filter> GetFilterList()
        {
            // Left leaves are added before right ones, which gives the left-to-right order the
            // summary requires.
            List<Filter> list = new List<Filter>();
            list.AddRange(this.leftChild.GetFilterList());
            list.AddRange(this.rightChild.GetFilterList());
            return list;
        }

    }
}
