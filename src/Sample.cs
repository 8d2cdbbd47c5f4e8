/*
 * A Unity test screen for GARTAROBillingHUB. Start subscribes handlers to its static events, and
 * OnGUI draws buttons that call its init, dispose, query and purchase methods. Results come back
 * only through those events, where each handler writes the status and any data to the Unity log.
 * Start runs before any OnGUI frame, so the handlers are attached before any button can be
 * pressed.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

using System;
using System.Collections.Generic;

public class Sample : MonoBehaviour {

    private void Start () {
        GARTAROBillingHUB.OnInitializationFinished += OnInitializationFinished;
        GARTAROBillingHUB.OnConsume += OnConsume;
        GARTAROBillingHUB.OnPurchaseStateChanged += OnPurchaseStateChanged;
        GARTAROBillingHUB.OnRetrieveItemsDetails += OnRetrieveItemsDetails;
        GARTAROBillingHUB.OnRetrieveOwnedItems += OnRetrieveOwnedItems;
    }

    private void Update () {
    }

    private void OnGUI() {
        // GUI.Button returns true only in the frame of the click, so each click makes one call.
        // The buttons are placed at y = 10 and then every 150 pixels from 150 to 750.
        if (GUI.Button(new Rect(100, 10, 150, 100), "Init")) {
            GARTAROBillingHUB.Init();
        } 

        if (GUI.Button(new Rect(100, 150, 150, 100), "Dispose"))
            GARTAROBillingHUB.Dispose();

        if (GUI.Button(new Rect(100, 300, 150, 100), "Get All Items Details"))
            GARTAROBillingHUB.GetAllItemsDetails();

        if (GUI.Button(new Rect(100, 450, 150, 100), "Get Owned Items"))
            GARTAROBillingHUB.GetOwnedItems();

        if (GUI.Button(new Rect(100, 600, 150, 100), "Purchase Crowns Large"))
            GARTAROBillingHUB.PurchaseItem("crowns_large");
        
        if (GUI.Button(new Rect(100, 750, 150, 100), "Purchase Crowns Small"))
            GARTAROBillingHUB.PurchaseItem("crowns_small");
    }

    private void OnInitializationFinished(string status) {
        Debug.Log("Test OnInitializationFinished status:" + status);
    }

    private void OnConsume(string status, string itemSku) {
        Debug.Log("Test OnConsume status:" + status);
    }

    private void OnPurchaseStateChanged(string status, string itemSku) {
        Debug.Log("Test OnPurchaseStateChanged status:" + status + ", item:" + itemSku);
    }

    private void OnRetrieveItemsDetails(string status, List<object> items) {
        Debug.Log("Test OnRetrieveItemsDetails status:" + status);
        // Each element is cast to Dictionary<string, object>, so another element type throws
        // InvalidCastException. A missing title, type, productMappedId or price key throws
        // KeyNotFoundException.
        foreach (Dictionary<string, object> item in items) {
            Debug.Log(string.Format("\t\tTitle: {0}, Type: {1}, MappedId: {2}, Price: {3}", item["title"], item["type"], item["productMappedId"], item["price"]));
        }
    }

    private void OnRetrieveOwnedItems(string status, List<object> items) {
        Debug.Log("Test OnRetrieveOwnedItems status:" + status);
        // Here each element is cast to string instead, so any non-string element throws
        // InvalidCastException.
        foreach (string item in items) {
            Debug.Log("Test\t" + item);
        }
    }
}
