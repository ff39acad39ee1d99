/*
 * Marks a method with a request limit: a time window and a maximum request count.
 */
using Microsoft.AspNetCore.Mvc;
using System;

namespace CYVITIX.Service.Base.Decorators
{
    [AttributeUsage(AttributeTargets.Method)]
    public class LimitRequest : Attribute
    {
        public int TimeWindow { get; set; }
        public int MaxRequests { get; set; }
    }
}
