-- The tests' own data set; each test uses its own contractors. Unknown to the registry: NIP 9935181904.
INSERT INTO SSCommon.STContractors (Shortcut, Name, Nip, Place) VALUES ('ALFA', 'Alfa Handel', '5260181596', 'Kraków');
INSERT INTO SSCommon.STContractors (Shortcut, Name, Nip, Place) VALUES ('ALFA2', 'Alfa Handel - oddział', '5260181596', 'Tarnów');
INSERT INTO SSCommon.STContractors (Shortcut, Name, Nip, Place) VALUES ('GAMMA', 'Gamma Produkcja', '6281948218', 'Łódź');
INSERT INTO SSCommon.STContractors (Shortcut, Name, Nip, Place) VALUES ('BETA', 'Beta Usługi', '1860913901', 'Gdańsk');
INSERT INTO SSCommon.STContractors (Shortcut, Name, Nip, Place) VALUES ('GAMMA2', 'Gamma Produkcja - magazyn', '6281948218', 'Łódź');
INSERT INTO SSCommon.STContractors (Shortcut, Name, Nip, Place) VALUES ('ZETA', 'Zeta Nieznana', '9935181904', 'Opole');
INSERT INTO SSCommon.STContractors (Shortcut, Name, Nip, Place) VALUES ('ETA', 'Eta Błędny NIP', '123', 'Radom');
INSERT INTO SSCommon.STContractorBankAccounts (ContractorId, AccountNo) VALUES (1, '93 7865 7975 4323 1948 7574 9118');
INSERT INTO SSCommon.STContractorBankAccounts (ContractorId, AccountNo) VALUES (2, '62527601895559797114710497');
INSERT INTO SSCommon.STContractorBankAccounts (ContractorId, AccountNo) VALUES (2, '28159013962459571177774121');
INSERT INTO SSCommon.STContractorBankAccounts (ContractorId, AccountNo) VALUES (3, '84656321223307924402685995');
INSERT INTO SSCommon.STContractorBankAccounts (ContractorId, AccountNo) VALUES (3, '28907866661760313721590109');
INSERT INTO SSCommon.STContractorBankAccounts (ContractorId, AccountNo) VALUES (4, '46507529170342366712768426');
INSERT INTO SSCommon.STContractorBankAccounts (ContractorId, AccountNo) VALUES (4, '28159013962459571177774121');
INSERT INTO SSCommon.STContractorBankAccounts (ContractorId, AccountNo) VALUES (5, '84656321223307924402685995');
INSERT INTO SSCommon.STContractorBankAccounts (ContractorId, AccountNo) VALUES (5, '28907866661760313721590109');
INSERT INTO SSCommon.STContactPersons (ContractorId, FirstName, SurName, Telephone, Email) VALUES (1, 'Anna', 'Nowak', '600100200', 'anna@alfa.pl');
INSERT INTO SSCommon.STContactPersons (ContractorId, FirstName, SurName, Telephone, Email) VALUES (3, 'Jan', 'Kowalski', '600300400', 'jan@gamma.pl');
