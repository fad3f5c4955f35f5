CREATE TABLE Activation (Product_Key TEXT);
