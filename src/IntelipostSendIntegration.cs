/*
 * Entity Framework mapping for INTELISPOST_SEND_INTEGRATION. Each row is one order event for
 * IntelipostController to send, and the controller updates the same row with its result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvteBex
{
    [Table("INTELISPOST_SEND_INTEGRATION")]
    public class IntelipostSendIntegration
    {
        public IntelipostSendIntegration()
        {

            // Starting with an empty set means a new instance never has a null attribute
            // collection.
            this.IntelipostAtributos = new HashSet<IntelipostAtributos>();
        }

        [Key]
        [Column("ID")]
        public int Id { get; set; }

        [Column("PEDIDO")]
        [StringLength(200)]
        public string Pedido { get; set; }

        [Column("TIPO_OPERACAO")]
        public int TipoOperacao { get; set; }

        /// <summary>
        /// A required single character. IntelipostController sets it to S only after an OK answer
        /// from the API.
        /// </summary>
        [Required]
        [StringLength(1)]
        [Column("STATUS")]
        public string Status { get; set; }

        [Column("ERRO")]
        public string Erro { get; set; }

        /// <summary>
        /// Nullable, but send operations 1 and 2 read .Value when building the request.
        /// </summary>
        [Column("DATA_HORA_EVENTO")]
        public DateTime? DataHoraEvento { get; set; }

        /// <summary>
        /// Computed means Entity Framework reads this value from the database and never writes it
        /// on insert or update.
        /// </summary>
        [DatabaseGenerated(
        DatabaseGeneratedOption.Computed)]
        [Column("DATA_ALTERACAO")]
        public DateTime DataAlteracao { get; set; }

        [Column("DATA_INTEGRACAO")]
        public DateTime? DataIntegracao { get; set; }

        [Column("NUMERO_VOLUME")]
        [StringLength(100)]
        public string NumeroVolume { get; set; }

        /// <summary>
        /// Virtual so that Entity Framework can load it lazily. getNamePrinter searches it for the
        /// IMPRESSORA attribute.
        /// </summary>
        public virtual ICollection<IntelipostAtributos> IntelipostAtributos { get; set; }
    }
}
