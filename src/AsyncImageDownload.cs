using System;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using XLAF.Public;

/// <summary>
/// Downloads an image by URL and sets it on an Image; the callback runs only once the sprite is set.
/// </summary>
public class AsyncImageDownload
{
    private static AsyncImageDownload instance;

    public static AsyncImageDownload Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new AsyncImageDownload();
            }
            return instance;
        }
    }

    public void SetAsyncImage(string url, Image image, Action callback = null)
    {
        var request = new HTTPRequest(new Uri(url), HTTPMethods.Get, (originalRequest, response) =>
        {
            if (originalRequest.State != HTTPRequestStates.Finished || response.StatusCode != 200)
            {
                Log.Debug("AsyncImageDownload failed", url, originalRequest.State);
                return;
            }
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(response.Data))
            {
                Log.Debug("AsyncImageDownload not an image", url);
                return;
            }
            image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            if (callback != null)
            {
                callback();
            }
        });
        request.Send();
    }
}
