/*
 * Contracts for filter trees that build SQL conditions. A filter tree yields a WHERE boolean
 * expression and a group filter tree a HAVING clause, both through IParameterFormatter. Either
 * tree can also be evaluated in memory against entities through IPropertyQuicker.
 */
using System;
using System.Collections.Generic;
using ESBasic.Emit.ForEntity;
using DataRabbit.DBAccessing;

namespace DataRabbit
{
    /// <summary>
    /// 过滤树。
    /// </summary>
    public interface IFilterTree
    {
        bool AllAnd { get; }
        bool AllOr { get; }
        IList<Filter> GetFilterList();
       
        bool Predicate<TEntity>(TEntity obj, IPropertyQuicker<TEntity> propertyQuicker);
        /// <summary>
        /// nextParaIndex and the parameter collection list are passed by ref, so nested nodes share
        /// one parameter counter and append their parameters to one list.
        /// </summary>
        string GetBooleanExpression(IParameterFormatter formatter, ref int nextParaIndex, ref IList<FilterParameterCollection> filterParaColletionList);
    }


    /// <summary>
    /// 分组过滤树；如果某个节点是非叶子节点，则它的Filter属性可以不考虑。
    /// </summary>
    public interface IGroupFilterTree
    {
        bool AllAnd { get; }
        bool AllOr { get; }
        IList<GroupFilter> GetGroupFilterList();
        string GetHavingStatement(IParameterFormatter formatter, ref int nextParaIndex, ref IList<FilterParameterCollection> filterParaColletionList);
        bool Predicate<TEntity>(List<TEntity> list, IPropertyQuicker<TEntity> propertyQuicker);
    }


    /// <summary>
    /// 格式化上下文。
    /// </summary>
    public interface IParameterFormatter
    {
        string FormatFiledSafely(string filed);

        string ParameterPrefix { get; }
    }


    [ESBasic.EnumDescription("逻辑运算符")]
    public enum LogicType
    {
        [ESBasic.EnumDescription("and")]
        And,

        [ESBasic.EnumDescription("or")]
        Or,
    }
}
