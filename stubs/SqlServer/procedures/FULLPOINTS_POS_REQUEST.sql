-- Part of the SQL Server stand-in: a post-request procedure for FULLPOINTS_ENVIOS_XML. The row
-- is done (return 1) when the portal's reply holds <Sucesso>true</Sucesso>; otherwise the reply's
-- <Mensagem> comes back as the error message (return 0).
-- PARAMETERS: @BodyResponse, @REGISTRO, @PROCEDURE_POS_REQUEST_ERROR_MESSAGE
UPDATE FULLPOINTS_ENVIOS_XML SET ResponseStatusCode = CASE WHEN @BodyResponse LIKE '%<Sucesso>true</Sucesso>%' THEN 200 ELSE 400 END WHERE REGISTRO = @REGISTRO;
SET @PROCEDURE_POS_REQUEST_ERROR_MESSAGE = CASE WHEN @BodyResponse LIKE '%<Sucesso>true</Sucesso>%' THEN NULL
    ELSE substr(@BodyResponse, instr(@BodyResponse, '<Mensagem>') + 10, instr(@BodyResponse, '</Mensagem>') - instr(@BodyResponse, '<Mensagem>') - 10) END;
RETURN CASE WHEN @BodyResponse LIKE '%<Sucesso>true</Sucesso>%' THEN 1 ELSE 0 END;
