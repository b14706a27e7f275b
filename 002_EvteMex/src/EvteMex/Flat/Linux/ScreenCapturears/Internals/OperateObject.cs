/*
 * Records one editing step on a screen capture: the kind of operation, the color used and an
 * untyped payload. Data is typed as object, so reading it back needs a cast to whatever type the
 * creator stored.
 */
using CPF.Drawing;

namespace EvteMex.Flat.Linux.ScreenCapturears.Internals
{
    /// <summary>
    /// 操作对象。
    /// </summary>
    public class OperateObject
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        public OperateObject()
        {
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        public OperateObject(OperateType operateType, CPF.Drawing.Color color, object data)
        {
            m_OperateType = operateType;
            m_Color = color;
            m_Data = data;
        }

        private OperateType m_OperateType;
        /// <summary>
        /// 操作类型。
        /// </summary>
        public OperateType OperateType
        {
            get { return m_OperateType; }
            set { m_OperateType = value; }
        }

        private Color m_Color;
        /// <summary>
        /// 颜色。
        /// </summary>
        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        private object m_Data;
        /// <summary>
        /// 数据。
        /// </summary>
        public object Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }
    }
}
