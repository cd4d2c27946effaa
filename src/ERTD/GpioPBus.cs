using System;

namespace Privifen.V7000.ERTD
{
    using System;
    using System.IO.Ports;
    using System.Security.Permissions;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Serialization;

    using Privifen.V7000.GPIO;
    using Privifen.V7000.PBus;



    /// <summary>
    /// The XmlInclude attributes let XmlSerializer write and read the transport, which is declared
    /// as the base type but holds a concrete serial, UDP or TCP transport.
    /// </summary>
    [XmlInclude(typeof(PBus_BaseTransport))]
    [XmlInclude(typeof(PBus_Serial))]
    [XmlInclude(typeof(PBus_Udp))]
    [XmlInclude(typeof(PBus_TcpHost))]
    [Serializable]
    public class GpioPBus : IDisposable, IGeneralPurposeIOPort, ISerializable
    {
        /// <summary>
        /// Sets how many inputs and outputs are built. Trigger functions 0 to 15 select an input,
        /// and higher functions are ignored.
        /// </summary>
        private const int inputOutputPorts = 16;

        protected PBus_BaseTransport pbus = null;  // transport layer type for generic calls
        [XmlElement("Name")]
        private string portName = string.Empty;

        /// <summary>
        /// The device's general purpose inputs.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private IGeneralPurposeInput[] inputs = null;

        /// <summary>
        /// The device's general purpose outputs.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private IGeneralPurposeOutput[] outputs = null;

        /// <summary>
        /// Label Value for the this <see cref="GpioPBus"/>.
        /// </summary>
        public string Name
        {
            get
            {
                return portName;
            }
            set
            {
                portName = value;
            }
        }

        /// <summary>
        /// Explicit interface defined label for the IP.
        /// </summary>
        string IGeneralPurposeIOPort.Name
        {
            get
            {
                return Name;
            }
            set
            {
                Name = value;
            }
        }

        /// <summary>
        /// The GPI (Inputs) of this port.
        /// </summary>
        protected ReadOnlyCollection<IGeneralPurposeInput> Inputs
        {
            get
            {
                return new ReadOnlyCollection<IGeneralPurposeInput>(inputs);
            }
        }

        /// <summary>
        /// The GPI (Inputs) of this port.
        /// </summary>
        ReadOnlyCollection<IGeneralPurposeInput> IGeneralPurposeIOPort.Inputs
        {
            get { return Inputs; }
        }

        /// <summary>
        /// The GPO (Outputs) of this port.
        /// </summary>
        protected ReadOnlyCollection<IGeneralPurposeOutput> Outputs
        {
            get
            {
                return new ReadOnlyCollection<IGeneralPurposeOutput>(outputs);
            }
        }

        /// <summary>
        /// The GPO (Outputs) of this port.
        /// </summary>
        ReadOnlyCollection<IGeneralPurposeOutput> IGeneralPurposeIOPort.Outputs
        {
            get { return Outputs; }
        }

        /// <summary>
        /// Address of this device.
        /// </summary>
        public int InputAddress { get; set; }

        public int OutputAddressMask { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GpioPBus"/> class.
        /// </summary>
        private GpioPBus()
        {
            InputAddress = 0;
            OutputAddressMask = 0;
        }


        /// <summary>
        /// The constructor is private, so an instance comes from a factory method. Each factory
        /// builds the transport and then calls Initialize, but none of them opens the transport.
        /// The caller must call Open.
        /// </summary>
        public static GpioPBus CreateSerialPBus(string name, string port, int baud, Parity parity, StopBits stopBits)
        {
            GpioPBus newGPIO = new GpioPBus();

            newGPIO.portName = name;
            newGPIO.pbus = new PBus_Serial()
            {
                Port = port,
                BaudRate = baud,
                Parity = parity,
                StopBits = stopBits,
            };
            
            newGPIO.Initialize();
            return newGPIO;
        }
        public static GpioPBus CreateUdpPBus(string name, int port)
        {
            GpioPBus newGPIO = new GpioPBus();

            newGPIO.portName = name;
            newGPIO.pbus = new PBus_Udp()
            {
                Port = port.ToString()
            };

            
            newGPIO.Initialize();
            return newGPIO;
        }

        public static GpioPBus CreateTcpPBus(string name, int port)
        {
            GpioPBus newGPIO = new GpioPBus();
            newGPIO.portName = name;

            newGPIO.pbus = new PBus_TcpHost()
            {
                Port = port.ToString()
            };


            newGPIO.Initialize();
            return newGPIO;
        }

        /// <summary>
        /// The arrays are built before the bus events are subscribed, because the trigger handler
        /// indexes the inputs array.
        /// </summary>
        private void Initialize()
        {

            AddInputs();
            AddOutputs();

            pbus.Protocol_Processor.QueryEvent += Protocol_Processor_QueryEvent;
            pbus.Protocol_Processor.TriggerEvent += Protocol_Processor_TriggerEvent;
        }

        /// <summary>
        /// A query is answered only when its address equals InputAddress exactly. The answer is
        /// this port's Name.
        /// </summary>
        private void Protocol_Processor_QueryEvent(object sender, PBusAddressArgs e)
        {
            if(!e.Address.Equals(InputAddress))
                return;

            pbus.QueryResponse(Name);
        }

        /// <summary>
        /// A trigger only ever sets an input and never clears it. Triggers whose address fails the
        /// mask check are ignored.
        /// </summary>
        private void Protocol_Processor_TriggerEvent(object sender, PBusTriggerArgs e)
        {

            if (!e.DoesAddressMatchMask(InputAddress)) // trigger for external mpgio
                return;
            // e.Function selects the input. For example, function 5 sets PBusInput5, while
            // function 16 or higher is dropped.
            if (e.Function < inputs.Length) // inputs are bits on the off board gpio
            {
                inputs[e.Function].Trigger(GpiState.Set);
            }
        }


        /// <summary>
        /// Create the general purpose inputs.
        /// </summary>
        private void AddInputs()
        {
            // Every input starts out Cleared.
            inputs = new GeneralPurposeInput[inputOutputPorts];

            for (int i = 0; i < inputs.Length; i++)
            {
                inputs[i] = new GeneralPurposeInput(this, string.Format("PBusInput{0}", i));
                inputs[i].CurrentState = GpiState.Cleared;
            }
        }

        /// <summary>
        /// Create the actual GPIO objects and associations.
        /// </summary>
        private void AddOutputs()
        {
            outputs = new GeneralPurposeOutput[inputOutputPorts];

            for (int i = 0; i < outputs.Length; i++)
            {
                outputs[i] = new GeneralPurposeOutput(this, string.Format("PBusOutput{0}", i));
                outputs[i].CurrentState = GpiState.Cleared;
                // Tag holds the pin index that GpioPBus_Changed reads back.
                outputs[i].Tag = i;
                outputs[i].Changed += new EventHandler<GpiEventArgs>(GpioPBus_Changed);
            }
        }

        /// <summary>
        /// Maps a changed output to its pin through Tag. Senders that are not a
        /// GeneralPurposeOutput, or that lack an int Tag, are ignored.
        /// </summary>
        private void GpioPBus_Changed(object sender, GpiEventArgs e)
        {
            GeneralPurposeOutput output = sender as GeneralPurposeOutput;
            if(output == null)
                return;
            
            if(output.Tag == null || 
                !(output.Tag is int) )
                return;

            int pin = (int)output.Tag;

            // Only a change to Set puts anything on the bus. For example, setting output 3 sends
            // Trigger(OutputAddressMask, 3), and clearing it sends nothing.
            if (e.State == GpiState.Set) // only send bits that are high.
                pbus.Trigger(OutputAddressMask, pin);
        }

        /// <summary>
        /// Opens the transport layer interface. This should be called after all properties are set programmatically or by serialization.
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            // Returns false when there is no transport, which is the case after Close.
            bool opened = false;
            if (pbus != null)
            {
                opened = pbus.Open();
            }

            return opened;
        }

        /// <summary>
        /// Close transport layer, any resources, and mark this | pbus as deinitialized
        /// </summary>
        public void Close()
        {
            if (pbus != null)
            {
                // Handlers are removed before the transport closes, so no bus event reaches this
                // object afterwards.
                pbus.Protocol_Processor.TriggerEvent -= Protocol_Processor_TriggerEvent;
                pbus.Protocol_Processor.QueryEvent -= Protocol_Processor_QueryEvent;

                foreach (IGeneralPurposeOutput output in outputs)
                {
                    // Removing a newly created delegate works because delegates compare equal when
                    // their target and method match.
                    output.Changed -= new EventHandler<GpiEventArgs>(GpioPBus_Changed);
                }


                pbus.Close();
                // Clearing the transport makes a second Close do nothing, and a later Open then
                // returns false.
                pbus = null;
            }
            
        }

        /// <summary>
        /// This bus would be considered equal to another if the name and addresses match.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Only the name and the two addresses are compared. The transport plays no part in
            // equality.
            GpioPBus other = obj as GpioPBus;
            if (other == null)
                return false;
            
            if (!Name.Equals(other.Name))
                return false;

            if (!InputAddress.Equals(other.InputAddress))
                return false;

            if (!OutputAddressMask.Equals(other.OutputAddressMask))
                return false;

            return true;
        }

        /// <summary>
        /// Hashes the name and the two addresses that Equals compares, so equal buses hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode() ^ InputAddress ^ OutputAddressMask;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GpioPBus"/> class with serialized data.
        /// </summary>
        /// <param name="info">
        /// The SerializationInfo that holds the serialized object data.
        /// </param>
        /// <param name="context">
        /// The StreamingContext that contains contextual information about the source or destination.
        /// </param>
        protected GpioPBus(SerializationInfo info, StreamingContext context) : this()
        {
            // this() first resets both addresses to zero, and then the stored values overwrite
            // them.
            if (info == null)
                throw new ArgumentNullException("info");

            portName = (string)info.GetValue("Name", typeof(string));
            pbus = (PBus_BaseTransport)info.GetValue("PBus", typeof(PBus_BaseTransport));
            InputAddress = (int)info.GetValue("InputAddress", typeof(int));
            OutputAddressMask = (int)info.GetValue("OutputAddressMask", typeof(int));

            Initialize();
        }

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">
        /// The SerializationInfo to populate with data.
        /// </param>
        /// <param name="context">
        /// The destination (see StreamingContext) for this serialization.
        /// </param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // These keys must match the names read back by the serialization constructor.
            info.AddValue("Name", portName);
            info.AddValue("PBus", pbus);
            info.AddValue("InputAddress", this.InputAddress);
            info.AddValue("OutputAddressMask", this.OutputAddressMask);

        }

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">
        /// The SerializationInfo to populate with data.
        /// </param>
        /// <param name="context">
        /// The destination (see StreamingContext) for this serialization.
        /// </param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // Forwards to the virtual method so that a derived class can add its own values.
            this.GetObjectData(info, context);
        }


        protected virtual void Dispose(bool disposing)
        {
            // Close also releases the bus event handlers and the output handlers.
            Close();

            if (pbus != null)
            {
                pbus.Dispose();
                pbus = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The object is already cleaned up, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

    }
}
