/*
 * Wraps the callback-driven blob service in promises. Each method creates a promise, starts the
 * service routine with the promise's Resolve as its callback, and returns the promise at once.
 * Because the callback is Resolve, any response the routine delivers resolves the promise,
 * including HTTP failures flagged by IsError. Rejection happens only when building or starting the
 * routine throws. Callers therefore need both a Catch and an IsError check.
 */
using UnityEngine;
using System;
using RESTClient;

using Azure.StorageServices;
using Promises;

public class BlobServiceAsync
{
    private BlobService service;

    public BlobServiceAsync(BlobService service)
    {
        this.service = service;
    }

    public IPromise<IRestResponse<AssetBundle>> GetAssetBundle(string resourcePath)
    {
        // The promise exists before the routine starts, so a synchronous throw can still reject it
        // and the caller always receives a promise.
        Promise<IRestResponse<AssetBundle>> promise = Promise<IRestResponse<AssetBundle>>.Create();

        try 
        {
            // The routine runs asynchronously. The promise is returned unsettled, and Resolve
            // fires later when the service invokes the callback.
            this.StartRoutine(service.GetAssetBundle(promise.Resolve, resourcePath));
        } 
        catch (Exception e) 
        {
            promise.Reject(e);
        }

        return promise;
    }

    public IPromise<IRestResponse<AudioClip>> GetAudioBlob(string resourcePath) 
    {
        Promise<IRestResponse<AudioClip>> promise = Promise<IRestResponse<AudioClip>>.Create();

        try 
        {
            this.StartRoutine(service.GetAudioBlob(promise.Resolve, resourcePath));
        } 
        catch (Exception e) 
        {
            promise.Reject(e);
        }

        return promise;
    }

    public IPromise<IRestResponse<byte[]>> GetBlob(string resourcePath) 
    {
        Promise<IRestResponse<byte[]>> promise = Promise<IRestResponse<byte[]>>.Create();

        try 
        {
            this.StartRoutine(service.GetBlob(promise.Resolve, resourcePath));
        } 
        catch (Exception e) 
        {
            promise.Reject(e);
        }

        return promise;
    }

    public IPromise<IRestResponse<Texture2D>> GetImageBlob(string resourcePath) 
    {
        Promise<IRestResponse<Texture2D>> promise = Promise<IRestResponse<Texture2D>>.Create();

        try 
        {
            this.StartRoutine(service.GetImageBlob(promise.Resolve, resourcePath));
        } 
        catch (Exception e) 
        {
            promise.Reject(e);
        }

        return promise;
    }

    public IPromise<IRestResponse<T[]>> GetJsonArrayBlob<T>(string resourcePath) 
    {
        Promise<IRestResponse<T[]>> promise = Promise<IRestResponse<T[]>>.Create();

        try 
        {
            this.StartRoutine(service.GetJsonArrayBlob<T>(promise.Resolve, resourcePath));
        } 
        catch (Exception e) 
        {
            promise.Reject(e);
        }

        return promise;
    }

    public IPromise<IRestResponse<T>> GetJsonBlob<T>(string resourcePath) 
    {
        Promise<IRestResponse<T>> promise = Promise<IRestResponse<T>>.Create();

        try 
        {
            this.StartRoutine(service.GetJsonBlob<T>(promise.Resolve, resourcePath));
        } 
        catch (Exception e) 
        {
            promise.Reject(e);
        }

        return promise;
    }

    /// <summary>
    /// Unlike the other methods, this returns the concrete RestResponse, which callers read for
    /// Content and IsError.
    /// </summary>
    public IPromise<RestResponse> GetTextBlob(string resourcePath) 
    {
        Promise<RestResponse> promise = Promise<RestResponse>.Create();

        try 
        {
            this.StartRoutine(service.GetTextBlob(promise.Resolve, resourcePath));
        } 
        catch (Exception e) 
        {
            promise.Reject(e);
        }

        return promise;
    }

    public IPromise<IRestResponse<T>> GetXmlBlob<T>(string resourcePath) 
    {
        Promise<IRestResponse<T>> promise = Promise<IRestResponse<T>>.Create();

        try 
        {
            this.StartRoutine(service.GetXmlBlob<T>(promise.Resolve, resourcePath));
        } 
        catch (Exception e) 
        {
            promise.Reject(e);
        }

        return promise;
    }

    public IPromise<IRestResponse<BlobResults>> ListBlobs(string resourcePath) 
    {
        Promise<IRestResponse<BlobResults>> promise = Promise<IRestResponse<BlobResults>>.Create();

        try 
        {
            this.StartRoutine(service.ListBlobs(promise.Resolve, resourcePath));
        } 
        catch (Exception e) 
        {
            promise.Reject(e);
        }

        return promise;
    }
}
