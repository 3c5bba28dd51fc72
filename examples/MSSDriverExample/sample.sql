-- Dados mínimos para o exemplo: o utilizador demo, o seu vendedor V1 e a tabela CLI (versão MSS 1, ERP 3)
DELETE FROM BOMSCFG; DELETE FROM MSUSR; DELETE FROM BOERPMSUSR; DELETE FROM BOERPUSRSync; DELETE FROM BOERPUSRTables;
DELETE FROM BOERPTableDefs; DELETE FROM BOERPFieldDefs; DELETE FROM BOERPFieldMaps;

INSERT INTO BOMSCFG (CFGGRP, CFGPAR, CFGVAL) VALUES ('ERP', 'CFGERPCode', '3'), ('ERP', 'CFGExportStocks', '1');

INSERT INTO MSUSR (USRUSR, USRVND, USRACL) VALUES ('demo', 'V1', '||A1');
INSERT INTO BOERPMSUSR (USRUSR, USRUtilizador, USRArmazem, USRAssociados, USROutrosAssociados, USRAllRecords, USROnlyInfoVnd, USRIncludeVend0, USRLastSyncDate, USRLastSyncTime)
    VALUES ('demo', 'demo', 'A1', '#V2#', '', 0, 1, 0, '20240315', '102000');
INSERT INTO BOERPUSRSync (VTBLVendIdx, VTBLTblID, VTBLSync, VTBLKill, VTBLLastSyncDate, VTBLLastSyncTime) VALUES ('V1', 'CLI', 1, 0, '20240315', '102000');

INSERT INTO BOERPTableDefs (TDVersion, TDTableID, TDERP, TDNSQL, TDFilter, TDJoins, TDMaster, TDDist, TDAdvMode, TDSQLText, TDFldDateChanged, TDFldHourChanged, TDFldSalesman, TDFilterValidate, TDConnection)
    VALUES ('1', 'CLI', 3, 1, 'CLI.Inactivo = 0', '@LEFT@ZONAS@ON@ZONAS.Zona = CLI.Zona', 'CLI', 0, 0, '', 'CLI.DataAlt', 'CLI.HoraAlt', 'CLI.Vendedor', '', 0);

INSERT INTO BOERPFieldDefs (FDTableID, FDIdx, FDDesc, FDName, FDType, FDSize, FDERPType, FDValidate, FDIsPrimaryKey) VALUES
    ('CLI', 1, 'Código', 'CLICOD', 'C', 20, 'STR', '[NOTEMPTY]', 1),
    ('CLI', 2, 'Nome', 'CLINOM', 'C', 100, 'STR', '', 0),
    ('CLI', 3, 'Zona', 'CLIZON', 'C', 50, 'STR', '', 0),
    ('CLI', 4, 'Data de criação', 'CLIDTC', 'D', 8, 'DAT', '', 0);

INSERT INTO BOERPFieldMaps (FMVersion, FMERP, FMTableID, FMNSQL, FMFldRowId, FMDefValue) VALUES
    ('1', 3, 'CLI', 1, 1, 'CLI.Cliente'),
    ('1', 3, 'CLI', 1, 2, 'CLI.Nome'),
    ('1', 3, 'CLI', 1, 3, 'ZONAS.Descricao'),
    ('1', 3, 'CLI', 1, 4, 'CLI.DataCriacao');
