namespace Market.Lib.Persistence.Database.Map
{
    using System;

    using SGDB;

    /// <summary>
    /// Passed to methods marked with PersistTrigger. Connection is the connection the triggering
    /// operation runs on.
    /// </summary>
    public struct PersistTriggerArgs
    {
        public PersistTriggerMoment Moment;
        public PersistTriggerEvent Event;
        public IConnection Connection;

        /// <summary>
        /// The trailing underscore is needed because "event" is a C# keyword.
        /// </summary>
        public PersistTriggerArgs(PersistTriggerMoment moment, PersistTriggerEvent event_, IConnection connection)
        {
            this.Moment = moment;
            this.Event = event_;
            this.Connection = connection;
        }
    };

    /// <summary>
    /// Marca um método estático como método de interceptação de triggers.
    /// O Método só aceitará parâmetros do tipo 'PersistTriggerArgs'
    /// definido pela biblioteca MarketLibrary, e o parâmetro da
    /// classe onde ele foi declarado.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class PersistTriggerAttribute : Attribute
    {
        /// <summary>
        /// Gets or Sets o momento do trigger.
        /// </summary>
        public PersistTriggerMoment Moment { get; set; }

        /// <summary>
        /// Gets or Sets os eventos que o trigger conhece.
        /// </summary>
        public PersistTriggerEvent Events { get; set; }

        /// <summary>
        /// Construtor padrão do Attribute PersistTrigger.
        /// </summary>
        public PersistTriggerAttribute() : base()
        {
            // do nothing here
        }

        /// <summary>
        /// Construtor do Attribute PersistTrigger.
        /// </summary>
        /// <param name="moment">Momento do trigger.</param>
        /// <param name="events">Eventos os quais o trigger se refere.</param>
        public PersistTriggerAttribute(PersistTriggerMoment moment, PersistTriggerEvent events)
            : base()
        {
            // Events holds the events the trigger responds to.
            this.Moment = moment;
            this.Events = events;
        }
    }
}
