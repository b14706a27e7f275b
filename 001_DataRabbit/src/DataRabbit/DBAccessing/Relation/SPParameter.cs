/*
 * Holds one stored procedure parameter as a plain name, value, direction and size;
 * StoredProcedureAccesser.CreateCommand reads all four properties to build a provider parameter
 * through DbCommandFactory.CreateParameter.
 */
using System.Data;
using ESBasic;

namespace DataRabbit.DBAccessing.Relation
{
    public class SPParameter
    {
        /// <summary>
        /// Decides whether the parameter is reported back: any direction other than Input is copied
        /// into the outputs dictionary after the procedure runs.
        /// </summary>
        private ParameterDirection direction;
        
        /// <summary>
        /// Becomes both the parameter name on the command and the key in the outputs dictionary, so
        /// two non-input parameters with the same name make Dictionary.Add throw.
        /// </summary>
        private string name;
        
        /// <summary>
        /// Sent as the input value; ExcuteNoneQuery and ExcuteQuery report results through their
        /// outputs dictionary and do not write them back into this field.
        /// </summary>
        private object value;

        private int maxSize;

        public ParameterDirection ParameterDirection
        {
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return direction;
            }
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                direction = value;
            }
        }
        
        public string Name
        {
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return name;
            }
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                name = value;
            }
        }

        
        public object Value
        {
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this.value = value;
            }
        }

        public int MaxSize
        {
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return maxSize;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                maxSize = value;
            }
        }
        
    }
}
