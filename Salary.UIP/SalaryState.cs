/*
 * Salary-specific UIP state. It keeps runtime info as a string entry in the base state and keeps
 * an execute-information object in a field. GetRuntimeInfo rebuilds a new RuntimeInfo from that
 * string on each call, and SetExecuteInfo saves the object and marks it with a state entry. The
 * field is set to null when the state is deserialized, and FilePersistence.Load then regenerates
 * it from the task id.
 */
using System;
using Microsoft.ApplicationBlocks.UIProcess;
using System.Runtime.Serialization;
using Salary.DataAccess;
using Salary.UIP;
using Salary.Common.ExecuteInfo;

namespace Salary.UIP
{
    [Serializable]
    public class SalaryState : State
    {
        private const String NameExecuteInfo = "_executeInfo_{10b5918b-f754-4dc7-9912-3df4a6af037d}";
        private const String NameRuntimeInfo = "_runtimInfo_{51ee0844-579b-4516-9545-2cac3cda85cf}";
        internal ExceuteInformation _ExecuteInfo = null;


        public SalaryState(IStatePersistence statePersistenceProvider) : 
            base(statePersistenceProvider)
        {
            
        }

        public SalaryState() : base()
        {

        }

        public SalaryState(System.Guid taskId) : 
            base(taskId)
        { }

        public SalaryState(System.Guid taskId, string navGraph) : 
            base(taskId, navGraph)
        { }

        public SalaryState(System.Guid taskId, string navGraph, string currentView) : 
            base (taskId, navGraph, currentView)
        { }

        public SalaryState(System.Guid taskId, System.String navigationGraph, System.String currentView, System.String navigateValue, IStatePersistence statePersistence) 
           : base(taskId, navigationGraph, currentView, navigateValue, statePersistence)
       { }

        public RuntimeInfo GetRuntimeInfo(Salary.Common.Context.Context context)
        {
            // Returns null when no runtime info has been set; otherwise each call returns a
            // separate object parsed by FromString.
            object value = base[NameRuntimeInfo];
            if (value != null)
            {
                RuntimeInfo result=new RuntimeInfo();
                result.FromString((string)value);
                return result;
            }
            return null;
        }

        public void SetRuntimeInfo(RuntimeInfo value)
        {
            base[NameRuntimeInfo] = value.ToString();
        }
        public ExceuteInformation GetExecuteInfo()
        {
            return _ExecuteInfo;
        }

        public void SetExecuteInfo(ExceuteInformation value)
        {
            _ExecuteInfo = value;
            if (value != null)
            {
                value.Save();
            }
            // Only the marker 1 is kept among the state entries, even when value is null; the
            // object itself lives in _ExecuteInfo.
            base[SalaryState.NameExecuteInfo] = 1;
        }

        /// <summary>
        /// Runs when state is read back, as in FilePersistence.Load, which then assigns
        /// _ExecuteInfo for a SalaryState.
        /// </summary>
        protected SalaryState(SerializationInfo serializationInfo, StreamingContext context)
            : base(serializationInfo, context)
        {
            _ExecuteInfo = null;
        }

    }
}
