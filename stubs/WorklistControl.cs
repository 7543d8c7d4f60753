// Stand-in for another maker's ActiveX worklist control that OCXWorklistReciever wraps: there is
// no COM and no EMR/HIS worklist server here. Connect announces the control (Connected), in place
// of the server's connection; an order reaches the receiver when Deliver is called with it (as the
// control's event would fire).
using System;

namespace BMSOCX
{
    public class WorklistOrderEventArgs : EventArgs
    {
        public DateTime ScheduleTime { get; set; }
        public string AccessNumber { get; set; }
        public string StudyDescription { get; set; }
        public string Physician { get; set; }
        public string PatientId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime Birthday { get; set; }
        public char Sex { get; set; }
        public string Department { get; set; }
        public string RoomNum { get; set; }
    }

    public class WorklistControl
    {
        public static event Action<WorklistControl> Connected;

        public event EventHandler<WorklistOrderEventArgs> OrderReceived;

        public void Connect(string ip)
        {
            Connected?.Invoke(this);
        }

        public void Disconnect()
        {
        }

        public void Deliver(WorklistOrderEventArgs order)
        {
            OrderReceived?.Invoke(this, order);
        }
    }
}
