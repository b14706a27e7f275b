/*
 * Holds one column name, comparison operator and value, and turns them into a parameterized SQL
 * condition plus the parameters it needs. BuildExpression picks one of three shapes by operator: a
 * parenthesized list for In and NotIn, a BETWEEN range for BetweenAnd, or a single parameter for
 * everything else. The ref counter is read and advanced for each parameter created, so names stay
 * distinct when a caller threads one counter through several conditions.
 */
using System.Collections;
using System.Text;
using DataRabbit;

namespace ComparisonExpressions
{
    /// <summary>
    /// 过滤条件，即：字段名 比较操作符 比较值。
    /// </summary>
    internal class FilterCondition
    {
                      private string _columnName;
                      private object _columnValue;
                      private ComparisonOperators _operator;

        public FilterCondition(string columnName, object columnValue, ComparisonOperators oper)
        {
            this._columnName = columnName;
            this._columnValue = columnValue;
            this._operator = oper;
        }


        /// <summary>
        /// 字段名。
        /// </summary>
        public string ColumnName
        {
                        get 
            {
                return this._columnName;
            } 
                        set 
            {
                this._columnName = value; 
            }
        }

        /// <summary>
        /// 比较值。
        /// </summary>
        public object ColumnValue
        {
                        get 
            {
                return this._columnValue;
            } 
                        set 
            {
                this._columnValue = value; 
            }
        }

        /// <summary>
        /// 比较算子。
        /// </summary>
        public ComparisonOperators Operator
        {
                        get 
            {
                return this._operator;
            } 
                        set 
            {
                this._operator = value; 
            }
        }


                public string BuildExpression(object owner, IParameterFormatter formatter, ref int nextParaIndex, out FilterParameterCollection filterParameterCollection)
        {
            // Parameter names are this prefix plus the running counter, e.g. Para_0, Para_1; the
            // formatter's ParameterPrefix is added only in the SQL text, not in the stored name.
            string paraPre = "Para_";//参数前缀
            filterParameterCollection = new DataRabbit.FilterParameterCollection(owner);
            
            string expre =null;


            if(this.Operator == ComparisonOperators.In ||this.Operator == ComparisonOperators.NotIn)
            {	
                StringBuilder strBuilder = new StringBuilder("");
                
                // ColumnValue must be enumerable here; a null value makes the foreach throw.
                // Example: values {3, 5} with nextParaIndex 0 and prefix @ give "@Para_0,@Para_1,"
                // and leave the counter at 2.
                foreach(var v in (IEnumerable)this.ColumnValue)
                {
                    string colParaName = paraPre + (nextParaIndex++).ToString();
                    filterParameterCollection.ParameterList.Add(new FilterParameter(colParaName, v));
                    
                    strBuilder.Append(formatter.ParameterPrefix);
                    strBuilder.Append(colParaName);
                    strBuilder.Append(",");
                }

                // Drops the trailing comma; an empty sequence skips this and yields "()".
                if(strBuilder.Length>0)
                {
                    strBuilder.Remove(strBuilder.Length-1,1);  
                }
                
                // The operator text comes from the enum's field description, not from the enum
                // name.
                expre = string.Format("{0} {1} ({2})", this.ColumnName,ESBasic.EnumDescription.GetFieldText(this.Operator),strBuilder.ToString());
            }
			else if(this.Operator == ComparisonOperators.BetweenAnd)
			{
				string startParaName = null;
				string endParaName = null;
                int i = -1;
                
                // Only the first two values are used, as start and end; extra items stop the loop.
                foreach(var v in (IEnumerable)this.ColumnValue)
                {
                    i++;
                    if(i>=2)
                    {
                        break;
                    }

					string colParaName = paraPre + nextParaIndex.ToString();
                    
                    if(i==0)
                    {
                        startParaName = colParaName;
                    }
                    else
                    {
						endParaName = colParaName;
                    }

                    // The counter advances once per value actually used. Example: values {10, 20}
                    // with nextParaIndex 4 give "Col BETWEEN @Para_4 AND @Para_5" and leave the
                    // counter at 6.
                    nextParaIndex++;
                    filterParameterCollection.ParameterList.Add(new FilterParameter(colParaName, v));
                }

                expre = string.Format("{0} BETWEEN {1}{2} AND {1}{3}", this.ColumnName, formatter.ParameterPrefix,startParaName,endParaName);
			}
            else
            {
                // Any other operator binds the whole ColumnValue as one parameter, even if it is a
                // collection.
                string colParaName = paraPre + (nextParaIndex++).ToString();
                filterParameterCollection.ParameterList.Add(new FilterParameter(colParaName, this.ColumnValue));

                expre = string.Format("{0} {1} {2}{3}", this.ColumnName, ESBasic.EnumDescription.GetFieldText(this.Operator), formatter.ParameterPrefix,colParaName);
            }
            
            return expre;
        }
    }
}
