// The e-receipt's seller, buyer and branch address, under the names the receipt documents use.
global using ReceiptSeller = Fly.ElectronicReceiptClasses.Seller;
global using ReceiptBuyer = Fly.ElectronicReceiptClasses.Buyer;
global using ReceiptBranchAddress = Fly.ElectronicReceiptClasses.BranchAddress;
