// Other names the program's files give to the framework's message icons: each stands for IdeaMessage.DialogIcons,
// whose members carry the spellings these files use (Warning, Information, Critical, ...).
global using ErrorTypeConstants = Privemex.Framework.IdeaMessage.DialogIcons;
global using MessageLevel = Privemex.Framework.IdeaMessage.DialogIcons;
global using MessageType = Privemex.Framework.IdeaMessage.DialogIcons;
global using IconsTypesEnum = Privemex.Framework.IdeaMessage.DialogIcons;
global using MsgTypeEnum = Privemex.Framework.IdeaMessage.DialogIcons;
global using IdeaMessageBoxType = Privemex.Framework.IdeaMessage.DialogIcons;
global using IdeaMessageLevelEnum = Privemex.Framework.IdeaMessage.DialogIcons;
global using MessageBoxEnum = Privemex.Framework.IdeaMessage.DialogIcons;
global using IdeaMessageBoxOptions = Privemex.Framework.IdeaMessage.DialogIcons;

// The e-receipt's seller, buyer and branch address, under the names the receipt documents use.
global using ReceiptSeller = Fly.ElectronicReceiptClasses.Seller;
global using ReceiptBuyer = Fly.ElectronicReceiptClasses.Buyer;
global using ReceiptBranchAddress = Fly.ElectronicReceiptClasses.BranchAddress;
