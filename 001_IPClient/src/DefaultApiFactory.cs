/*
 * Delegate type that produces an IDefaultApi client for a given base URL.
 */
using System;

namespace IPClient
{
    public delegate IPClient.Api.IDefaultApi ApiFactory(String baseUrl);
}
