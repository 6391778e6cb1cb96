namespace SelviVan.Inbox;

/// <summary>Trạng thái việc cần làm.</summary>
public enum InboxStatus { Open, Answered, Done, Cancelled }
