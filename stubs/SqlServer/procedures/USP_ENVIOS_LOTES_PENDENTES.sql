-- Part of the SQL Server stand-in: the eSocial events still to send.
-- PARAMETERS:
SELECT ID, Empresa_Usuaria, Tipo_Ambiente, Inscricao_Federal_Transmissor, Inscricao_Federal_Certificado, Certificado, TX2
FROM ESOCIAL_ENFILEIRAMENTO_LOTE_EVENTO
WHERE LOTE IS NULL AND MENSAGEM_ERRO IS NULL
ORDER BY ID;
