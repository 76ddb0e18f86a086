/*
 * Delegate that builds an exception from a method name and a RestSharp response.
 */
using RestSharp;
using System;
namespace IPClient.Client
{
    public delegate Exception ExceptionFactory(string methodName, IRestResponse response);
}
