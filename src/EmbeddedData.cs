namespace Eltador
{
    /// <summary>
    /// Wraps a Name and a Payload of any serializable type into an object, that can be embedded into the Document
    /// </summary>
    /// <typeparam name="TPayload">The payload can be of any type</typeparam>
    public class EmbeddedData<TPayload>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmbeddedData{TPayload}"/> class.
        /// </summary>
        public EmbeddedData(string name, TPayload payload)
        {
            // Name is stored with the payload so it survives serialization into the document.
            this.Name = name;
            this.Payload = payload;
        }

        /// <summary>
        /// Gets the <see cref="string"/> name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; }

        /// <summary>
        /// Gets the payload.
        /// </summary>
        /// <value>
        /// The payload.
        /// </value>
        public TPayload Payload { get; }
    }
}
