using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.ApplicationBlocks.UIProcess;
using System.Threading;
using System.Collections;
using Salary.Common.ExecuteInfo;
using Salary.SystemFramework;

namespace Salary.UIP
{
    /// <summary>
    /// Stores each task's State as one binary-serialized file named by its task id under
    /// PersistencePath; writes run on a background thread.
    /// </summary>
    public class FilePersistence : IStatePersistence
    {
        //STATIC////////////////////
        private static String _path = null;
        /// <summary>
        /// Null until Init has run; ClearTask reads it to find state files to delete.
        /// </summary>
        public static String PersistencePath
        {
            get { return _path; }
        }

        /// <summary>
        /// Shared across all instances; holds each task id's latest save thread while it runs.
        /// </summary>
        private static Hashtable SaveThreads = new Hashtable();
        private State state;
        public FilePersistence() { }

        public virtual void Init(NameValueCollection statePersistenceParameters)
        {
            //retrieve configuration parameters
            _path = statePersistenceParameters["path"];
            // An empty or missing "path" parameter falls back to a folder under the application
            // file path.
            if (_path == null || _path == "")
            {
                _path = @"UIP StatePersistence";
            }

            //add the trailing "\" if required
            _path = Path.Combine(ApplicationConfiguration.ApplicationFilePath, _path) + @"\";
        }

        /// <summary>
        /// If a save for the same task id is still running, this call's thread waits for it and
        /// then writes, so the newer state is the one kept.
        /// </summary>
        public void Save(State state)
        {
            // The thread reads this field, so a second Save on the same instance before the thread
            // runs changes which state it writes.
            this.state = state;
            lock (SaveThreads)
            {
                Thread running = (Thread)SaveThreads[state.TaskId];
                Thread t = new Thread(delegate()
                {
                    if (running != null)
                        running.Join();
                    // A failed write is logged; it must not end the process from this thread.
                    try { _Save(); }
                    catch (Exception ex) { ApplicationLog.WriteError(ApplicationLog.FormatException(ex, "FilePersistence.Save")); }
                    lock (SaveThreads)
                    {
                        if (SaveThreads[state.TaskId] == Thread.CurrentThread)
                            SaveThreads.Remove(state.TaskId);
                    }
                });
                SaveThreads[state.TaskId] = t;
                t.Start();
            }
        }

        /// <summary>
        /// FileMode.Create replaces any earlier file for this task, so the newest completed save
        /// wins.
        /// </summary>
        private void _Save()
        {
            //make sure path exists
            if (!Directory.Exists(_path))
            {
                Directory.CreateDirectory(_path);
            }

            FileStream fs = new FileStream(_path + state.TaskId.ToString(), FileMode.Create);
            try
            {
                //serialize and save
                byte[] serializedState = ToByteArray(state);
                fs.Write(serializedState, 0, serializedState.Length);
                fs.Close();
            }
            finally
            {
                if (fs != null)
                    fs.Dispose();
            }
        }

        /// <summary>
        /// Throws if no file exists for the task id; FileMode.Open does not create one.
        /// </summary>
        public State Load(Guid taskId)
        {
            State state = null;
            byte[] serializedState = null;

            //load serialized data from a file, deserilize and return
            using (FileStream inputFile = new FileStream(_path + taskId.ToString(), FileMode.Open))
            {
                serializedState = new byte[inputFile.Length];
                inputFile.Read(serializedState, 0, serializedState.Length);
                inputFile.Close();
                state = FromByteArray(serializedState);
            }
            // The execute information is not serialized, so it is rebuilt from the task id after
            // each load.
            if (state is SalaryState)
            {
                ((SalaryState)state)._ExecuteInfo = ExceuteInformation.GenerateExceuteInformation(taskId.ToString(), "");
            }
            return state;
        }

        /// <summary>
        /// Any failure, such as a missing or locked file, is ignored.
        /// </summary>
        public void Remove(Guid taskId)
        {
            try
            {
                File.Delete(_path + taskId.ToString());
            }
            catch { }
        }

        protected virtual byte[] ToByteArray(State state)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream memoryStream = new MemoryStream();

            formatter.Serialize(memoryStream, state);
            // GetBuffer returns the whole internal buffer, which can be longer than the written
            // data; the file may hold trailing bytes past the serialized object.
            return memoryStream.GetBuffer();
        }

        protected virtual State FromByteArray(byte[] serializedObj)
        {
            MemoryStream memoryStream = new MemoryStream(serializedObj);
            BinaryFormatter formatter = new BinaryFormatter();

            return (State)formatter.Deserialize(memoryStream);
        }
    }
}
