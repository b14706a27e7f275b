/*
 * Keeps the drawing operations in an ordered list that can be added to, trimmed from the end, or
 * emptied.
 */
using System.Collections.Generic;
using CPF.Drawing;

namespace EvteMex.Flat.Linux.ScreenCapturears.Internals
{
    /// <summary>
    /// 操作管理器：按顺序保存截图上的绘画操作。
    /// </summary>
    public class OperateManager
    {
        private List<OperateObject> m_OperateList = new List<OperateObject>();
        /// <summary>
        /// 操作列表，最早的在前。
        /// </summary>
        public List<OperateObject> OperateList
        {
            // Returns the live list, not a copy, so callers that change it change the manager's
            // state directly.
            get { return m_OperateList; }
        }

        /// <summary>
        /// 操作个数。
        /// </summary>
        public int OperateCount
        {
            get { return m_OperateList.Count; }
        }

        /// <summary>
        /// 添加一个操作。
        /// </summary>
        public void AddOperate(OperateType operateType, Color color, object data)
        {
            m_OperateList.Add(new OperateObject(operateType, color, data));
        }

        /// <summary>
        /// 撤销最后一个操作；列表为空时什么也不做。
        /// </summary>
        public void RedoOperate()
        {
            // Without this guard, an empty list would call RemoveAt(-1) and throw
            // ArgumentOutOfRangeException.
            if (m_OperateList.Count > 0)
            {
                // Removes the newest entry. For example, with 3 operations index 2 goes, and
                // OperateCount becomes 2.
                m_OperateList.RemoveAt(m_OperateList.Count - 1);
            }
        }

        /// <summary>
        /// 清除所有操作。
        /// </summary>
        public void Clear()
        {
            m_OperateList.Clear();
        }
    }
}
