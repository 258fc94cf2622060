/*
 * Plain JSON shapes for a shipping service request and response, plus IntelipostAtributos, an
 * entity that stores name/value pairs for an IntelipostSendIntegration row. The lower_snake
 * property names match the JSON keys as they are written.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvteBex
{    

    public class IntelipostResponse
    {
        public string status { get; set; }
        /// <summary>
        /// Messages the service returns, each with a type, text and key.
        /// </summary>
        public MessageIntelipostResponse[] messages { get; set; }
        public ContentIntelipost content { get; set; }
    }

    public class MessageIntelipostResponse
    {
        public string type { get; set; }
        public string text { get; set; }
        public string key { get; set; }
    }

    public class ContentIntelipost
    {
        public string order_number { get; set; }
        public string shipment_order_volume_number { get; set; }
        public string label_url { get; set; }
    }

    /// <summary>
    /// Request body carrying an order number and an event date, the date as a string.
    /// </summary>
    public class IntelipostRequest
    {
        public string order_number { get; set; }
        public string event_date { get; set; }
    }

    [Table("INTELIPOST_ATRIBUTOS")]
    public class IntelipostAtributos
    {
        [Key]
        [Column("ID")]
        public int Id { get; set; }

        /// <summary>
        /// ForeignKey names the navigation property below, so Registro holds the key of the linked
        /// IntelipostSendIntegration row.
        /// </summary>
        [Column("REGISTRO")]
        [ForeignKey("IntelipostSendIntegration")]
        public int Registro { get; set; }

        /// <summary>
        /// StringLength caps the attribute name at 100 characters under data-annotation validation.
        /// </summary>
        [Column("NOME")]
        [StringLength(100)]
        public string NomeAtributo { get; set; }

        [Column("VALOR")]
        public string ValorAtributo { get; set; }

        public virtual IntelipostSendIntegration IntelipostSendIntegration { get; set; }
    }
}
