// Stand-in for CPF's triggers (CPF is a UI framework served by no registry): kept with their
// element; styling does nothing more.
using System;
using System.Collections.Generic;
using CPF.Styling;

namespace CPF.Styling
{
    public class Trigger
    {
        public Trigger() { }

        public Trigger(string property, Relation targetRelation, Func<object, bool> propertyConditions = null)
        {
            Property = property;
            TargetRelation = targetRelation;
            PropertyConditions = propertyConditions;
        }

        public string Property { get; set; }
        public Relation TargetRelation { get; set; }
        public Func<object, bool> PropertyConditions { get; set; }
        public Dictionary<string, object> Setters { get; } = new Dictionary<string, object>();
    }
}

namespace CPF
{
    public class Triggers : Collection<Trigger>
    {
        /// <summary>
        /// The setters are only stored on the Trigger; unlike CPF, which applies them to elements
        /// while the property condition holds, nothing is ever set.
        /// </summary>
        public Trigger Add(string Property, Relation TargetRelation, Func<object, bool> PropertyConditions = null, params (string property, object value)[] setters)
        {
            Trigger t = new Trigger(Property, TargetRelation, PropertyConditions);
            foreach ((string property, object value) s in setters) t.Setters[s.property] = s.value;
            Add(t);
            return t;
        }
    }

    /// <summary>Which elements a trigger applies to.</summary>
    public class Relation
    {
        public static Relation Me { get { return new Relation(); } }

        public Func<UIElement, bool> Filter { get; private set; }

        public Relation Children(Func<UIElement, bool> filter = null)
        {
            return new Relation { Filter = filter };
        }
    }
}
