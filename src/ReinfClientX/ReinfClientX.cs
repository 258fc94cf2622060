/*
 * Declares managed views of COM types through which .NET code reads the results of sending a lot
 * of events and of querying a lot. The views are an integer enum plus four interfaces whose
 * members are all read-only. The runtime forwards each getter and Count call to the underlying COM
 * object instead of running managed code. The two indexers return further COM objects
 * (spdRetConsultarLoteItem and spdRetConsultarLoteOcorrencia), so a query result is read as nested
 * lists.
 */
namespace ReinfClientX
{
    /// <summary>
    /// The Guid together with the TypeIdentifier scope and name give this enum a type identity that
    /// the runtime can match against other declarations carrying the same identity, so these
    /// attribute values must stay exactly as they are.
    /// </summary>
    [global::System.Runtime.InteropServices.Guid("36AC5CFD-BBC1-4E4D-A164-53D43F2354FC")]
    [global::System.Runtime.InteropServices.TypeIdentifier("3630acdd-00c5-4a63-bd37-9a2fd253ca27", "ReinfClientX.VersaoManualKind")]
    public enum VersaoManualKind : int
    {
        /// <summary>
        /// Values cross COM as 32-bit integers, so the COM side sees only the numbers 0, 1 and 2,
        /// never the member names; renumbering a member changes what it means there.
        /// </summary>
        vm11 = 0x00000000,
        vm12 = 0x00000001,
        vm13 = 0x00000002,
    }

    /// <summary>
    /// With ComImport, casting a COM object to this interface asks that object for the interface
    /// identified by this Guid; the bare TypeIdentifier takes the type's identity from that Guid.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("C2E05710-EAC1-43C6-A4C9-B7462354BE72")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IspdRetEnviarLoteEventos
    {
        /// <summary>
        /// Late-bound callers use this DispId to look up the property, and the same value is
        /// repeated on the getter; it must agree with the COM type's own numbering.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(0x000000c9)]
        string IdLote
        {
            // InternalCall marks the getter as having no managed body, so the runtime routes the
            // call into the COM object, and the BStr return is turned into a .NET string.
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(0x000000c9)]
            get;
        }

        [global::System.Runtime.InteropServices.DispId(0x000000ca)]
        string Mensagem
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(0x000000ca)]
            get;
        }
    }

    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("EA8792A4-50B5-40D3-A069-6853D328A235")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IspdRetConsultarLoteOcorrencia
    {
        /// <summary>
        /// DispIds are scoped to a single interface, so 0xc9 here names Codigo while the same
        /// number names IdLote in IspdRetEnviarLoteEventos.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(0x000000c9)]
        string Codigo
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(0x000000c9)]
            get;
        }

        [global::System.Runtime.InteropServices.DispId(0x000000ca)]
        string Descricao
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(0x000000ca)]
            get;
        }
    }

    /// <summary>
    /// Describes one entry of a lot query result, with its own fields and a nested indexed list of
    /// occurrences.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("DCDA5794-0235-4EF3-AAC5-866097B4D828")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IspdRetConsultarLoteItem
    {
        [global::System.Runtime.InteropServices.DispId(0x000000c9)]
        string NumeroRecibo
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(0x000000c9)]
            get;
        }

        [global::System.Runtime.InteropServices.DispId(0x000000ca)]
        string IdEvento
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(0x000000ca)]
            get;
        }

        [global::System.Runtime.InteropServices.DispId(0x000000cb)]
        string cStat
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(0x000000cb)]
            get;
        }

        /// <summary>
        /// IndexerName publishes this indexer to other languages and to COM as Ocorrencias rather
        /// than the default Item; C# callers still write item[i].
        /// </summary>
        [global::System.Runtime.CompilerServices.IndexerName("Ocorrencias")]
        [global::System.Runtime.InteropServices.DispId(0x000000cd)]
        global::ReinfClientX.spdRetConsultarLoteOcorrencia this[[global::System.Runtime.InteropServices.In] int aIndex]
        {
            // Marshaling the return as Interface means the caller receives a runtime-callable
            // wrapper around a COM interface pointer rather than a managed object.
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            [global::System.Runtime.InteropServices.DispId(0x000000cd)]
            get;
        }

        /// <summary>
        /// Count is declared as a method rather than a property, so it must be called with
        /// parentheses.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(0x000000ce)]
        int Count();

        [global::System.Runtime.InteropServices.DispId(0x000000d0)]
        string Status
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(0x000000d0)]
            get;
        }
    }

    /// <summary>
    /// Root of a lot query result: it holds the protocol number, message and status, and the
    /// Eventos indexer leads to the per-item objects.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("DF5A22AF-D0E5-4F40-B5E6-1235AC8AC0C3")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IspdRetConsultarLote
    {
        [global::System.Runtime.InteropServices.DispId(0x000000c9)]
        string NumeroProtocolo
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(0x000000c9)]
            get;
        }

        [global::System.Runtime.InteropServices.DispId(0x000000cb)]
        string Mensagem
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(0x000000cb)]
            get;
        }

        /// <summary>
        /// Here Count is declared before the indexer, the reverse of IspdRetConsultarLoteItem. For
        /// the default dual COM interface, declaration order fixes the vtable slots used by
        /// early-bound calls, so each interface keeps the order of its own COM definition rather
        /// than a shared layout.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispId(0x000000cc)]
        int Count();

        /// <summary>
        /// Exposed to other languages and COM under the name Eventos; each index yields one
        /// spdRetConsultarLoteItem.
        /// </summary>
        [global::System.Runtime.CompilerServices.IndexerName("Eventos")]
        [global::System.Runtime.InteropServices.DispId(0x000000cd)]
        global::ReinfClientX.spdRetConsultarLoteItem this[[global::System.Runtime.InteropServices.In] int aIndex]
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            [global::System.Runtime.InteropServices.DispId(0x000000cd)]
            get;
        }

        /// <summary>
        /// This Status uses DispId 0xcf, whereas Status on IspdRetConsultarLoteItem uses 0xd0; each
        /// number is fixed by its own COM interface, and a shared property name does not imply a
        /// shared DispId.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(0x000000cf)]
        string Status
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(0x000000cf)]
            get;
        }
    }

}
