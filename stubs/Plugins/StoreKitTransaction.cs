// Stand-in for the iOS StoreKit plugin's transaction record; the stand-in never has one to give.
public class StoreKitTransaction {
}
