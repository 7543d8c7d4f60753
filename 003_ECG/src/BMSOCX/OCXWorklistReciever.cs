/*
 * Keeps one shared receiver that owns at most one worklist control at a time: Start replaces any
 * earlier connection, and each order the control raises is saved at once as an ECG worklist
 * record.
 */
using System;
using CommonLibs;
using Database;

namespace BMSOCX
{
    /// <summary>
    /// Receives worklist orders from the EMR/HIS server through the worklist control and stores
    /// each as a worklist record.
    /// </summary>
    public class OCXWorklistReciever
    {
        private static readonly OCXWorklistReciever _instance = new OCXWorklistReciever();
        private WorklistControl _control;

        public static OCXWorklistReciever GetInstance()
        {
            return _instance;
        }

        private OCXWorklistReciever()
        {
        }

        public void Start(string ip)
        {
            // Stopping first means a second Start never leaves an old control connected with Store
            // still attached.
            Stop();
            _control = new WorklistControl();
            _control.OrderReceived += Store;
            _control.Connect(ip);
        }

        public void Stop()
        {
            if (_control != null)
            {
                // Store is detached before Disconnect, so the dropped control no longer reaches
                // the database.
                _control.OrderReceived -= Store;
                _control.Disconnect();
                _control = null;
            }
        }

        private void Store(object sender, WorklistOrderEventArgs order)
        {
            // Age, AgeUnit, Weight, Height, Smoke and Pacemaker are not filled from the order and
            // keep their defaults; Race is set to None.
            SecureSQLite3Interface.GetInstance().CreateRecord(new Worklist
            {
                Type = StudyEnum.ECG,
                ScheduleTime = order.ScheduleTime,
                AccessNum = order.AccessNumber,
                StudyDescription = order.StudyDescription,
                Physician = order.Physician,
                PatientId = order.PatientId,
                FirstName = order.FirstName,
                LastName = order.LastName,
                Birthday = order.Birthday,
                Gender = Utils.GenderEnumFrom(order.Sex),
                Race = RaceEnum.None,
                Department = order.Department,
                RoomNum = order.RoomNum,
            });
        }
    }
}
