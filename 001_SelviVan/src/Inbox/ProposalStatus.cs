namespace SelviVan.Inbox;

/// <summary>Trạng thái đề xuất sửa plan.</summary>
public enum ProposalStatus { Pending, Accepted, Partial, Rejected }
