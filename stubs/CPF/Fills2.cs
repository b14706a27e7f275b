// Stand-in for CPF (served by no registry): gradient fills, transforms, easing and the helper
// extensions the client calls. Nothing is painted or animated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Reflection;
using CPF.Drawing;

namespace CPF
{
    public class LinearGradientFill : ViewFill
    {
        public PointField StartPoint { get { return GetValue<PointField>(); } set { SetValue(value); } }
        public PointField EndPoint { get { return GetValue<PointField>(); } set { SetValue(value); } }
        public Collection<GradientStop> GradientStops { get; } = new Collection<GradientStop>();
    }

    public abstract class Transform : CpfObject
    {
        public static Transform Identity { get { return new RotateTransform(0); } }
    }

    public class RotateTransform : Transform
    {
        public RotateTransform(float angle)
        {
            Angle = angle;
        }

        public float Angle { get { return GetValue<float>(); } set { SetValue(value); } }
    }

    public static class ObjectExtenstions
    {
        /// <summary>One object per row: a dictionary of the row's column values.</summary>
        public static IList ToItems(this DataTable dataTable)
        {
            List<object> list = new List<object>();
            foreach (DataRow row in dataTable.Rows)
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                foreach (DataColumn c in dataTable.Columns) item[c.ColumnName] = row[c];
                list.Add(item);
            }
            return list;
        }

        public static void SetPropretyValue(this object obj, string propertyName, object value)
        {
            PropertyAccess.Set(obj, propertyName, value);
        }

        /// <summary>Runs the action on the object; returns the object.</summary>
        public static T Tee<T>(this T obj, Action<T> action) where T : CpfObject
        {
            action(obj);
            return obj;
        }
    }
}

namespace CPF.Controls
{
    /// <summary>Bindings and commands added to an element inside an initializer.</summary>
    public static class ElementExtensions
    {
        /// <summary>Binds the property to the DataContext's sourcePropertyName; returns the object.</summary>
        public static T Bind<T>(this T obj, string propertyName, string sourcePropertyName) where T : CpfObject
        {
            obj.Bindings.Add(propertyName, sourcePropertyName);
            return obj;
        }

        /// <summary>Adds the command for the event name; returns the object.</summary>
        public static T AddCommand<T>(this T obj, string eventName, Action<CpfObject, object> action) where T : CpfObject
        {
            obj.Commands.Add(eventName, action);
            return obj;
        }
    }
}

namespace CPF.Drawing
{
    public struct GradientStop
    {
        public GradientStop(Color color, float position)
        {
            Color = color;
            Position = position;
        }

        public Color Color { get; set; }
        public float Position { get; set; }
    }
}

namespace CPF.Animation
{
    public interface IEase
    {
    }

    public class PowerEase : CpfObject, IEase
    {
    }

    public static class ObjEx
    {
        /// <summary>Sets the property straight to its target value; nothing is animated.</summary>
        public static S TransitionValue<T, S>(this S obj, Expression<Func<S, T>> expression, T targetValue, TimeSpan duration, IEase ease = null, AnimateMode animateMode = AnimateMode.Linear, Action completed = null, uint iterationCount = 1)
        {
            MemberExpression m = expression.Body as MemberExpression;
            if (m != null && m.Member is PropertyInfo) ((PropertyInfo)m.Member).SetValue(obj, targetValue);
            if (completed != null) completed();
            return obj;
        }
    }
}
